/*
 * An order custom field: label, entered value, required flag, a validation regex and the scope it
 * applies to.
 */
namespace MibeRex.Entities
{
    public class CustomField
    {
        public long Id { get; set; }
        public string Label { get; set; }
        public string Value { get; set; }
        public bool IsRequired { get; set; }
        public string ValidationRegex { get; set; }
        public CustomFieldScope Scope { get; set; }
    }
}
