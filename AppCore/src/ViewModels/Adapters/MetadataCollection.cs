/*
 * Turns a sequence of metadata key/value pairs into a string dictionary and exposes a few fixed
 * keys as properties that return null when the key is missing.
 */
using System.Collections.Generic;
using MibeRex.Entities;

namespace AppCore.ViewModels.Adapters
{
    public class MetadataCollection : Dictionary<string, string>
    {
        public MetadataCollection(IEnumerable<MetadataItem> metadata)
        {
            // A null sequence leaves the dictionary empty instead of throwing.
            if (metadata == null)
                return;

            foreach (var item in metadata)
                Add(item.Key, item.Value);
        }

        public string DisplayGroupName
        {
            get { return GetValueOrNull("display-group-name"); }
        }

        public string DisplayGroupOptionName
        {
            get { return GetValueOrNull("display-group-option-name"); }
        }

        public string DisplayStyle
        {
            get { return GetValueOrNull("display-style"); }
        }

        public string DisplayOptionName
        {
            get { return GetValueOrNull("display-option-name"); }
        }

        public string NavigationStyle
        {
            get { return GetValueOrNull("navigation-style"); }
        }

        public string AutoContinue
        {
            get => GetValueOrNull("apps-auto-continue");
        }

        private string GetValueOrNull(string key)
        {
            // Checking first avoids the KeyNotFoundException the indexer throws for an absent key.
            return ContainsKey(key) ? this[key] : null;
        }
    }
}
