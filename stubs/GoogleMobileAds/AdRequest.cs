// Stands in for the Google Mobile Ads plug-in's AdRequest: an ad request (its extra parameters go nowhere).
namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        public class Builder
        {
            public Builder AddExtra(string key, string value)
            {
                return this;
            }

            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }
}
