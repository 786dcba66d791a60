// Stands in for the Unity Ads plug-in's MetaData: key/value settings of one category (e.g. GDPR consent).
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
    public class MetaData
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public MetaData(string category)
        {
            this.category = category;
        }

        public string category { get; private set; }

        public void Set(string key, object value)
        {
            values[key] = value;
        }

        public object Get(string key)
        {
            object value;
            return values.TryGetValue(key, out value) ? value : null;
        }
    }
}
