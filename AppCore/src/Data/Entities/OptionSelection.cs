/*
 * One option selection: the chosen option items, custom field values and an optional parent option
 * id.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace AppCore.Data.Entities
{
    public class OptionSelection
    {
        public IList<OptionSelectionItem> Options { get; set; }

        public IList<CustomFieldValue> CustomFieldValues { get; set; }

        public long? ParentOptionId { get; set; }
    }
}
