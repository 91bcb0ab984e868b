/*
 * Pairs a custom field's value string with its own id and an option id.
 */
using MibeRex.Entities;

namespace AppCore.Data.Entities
{
    public class CustomFieldValue
    {
        public long OptionId { get; set; }
        public long Id { get; set; }
        public string Value { get; set; }
    }
}
