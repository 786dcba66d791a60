// Stands in for the Google Mobile Ads plug-in's AdRequest: an ad request with its extra parameters.
using System.Collections.Generic;

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        public class Builder
        {
            private readonly Dictionary<string, string> extras = new Dictionary<string, string>();

            public Builder AddExtra(string key, string value)
            {
                extras[key] = value;
                return this;
            }

            public AdRequest Build()
            {
                return new AdRequest(new Dictionary<string, string>(extras));
            }
        }

        private AdRequest(Dictionary<string, string> extras)
        {
            Extras = extras;
        }

        public Dictionary<string, string> Extras { get; private set; }
    }
}
