namespace MibeRex.Entities
{
    /// <summary>
    /// Model of a billing method's required fields to accept payment in the Mellania API. An example of two fields included
    /// in a billing method field input object would be to accept a pin and credit card number in a gift card transaction.
    /// </summary>
    public class BillingFieldInput
    {
        /// <summary>
        /// The name of the billing field.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The type of billing field.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// The label for the billing field. Ex: Credit card number
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// The minimum length of the entered value.
        /// </summary>
        public int MinLength { get; set; }

        /// <summary>
        /// The maximum length of the entered value.
        /// </summary>
        public int MaxLength { get; set; }

        /// <summary>
        /// Whether the field is mandatory.
        /// </summary>
        public bool IsMandatory { get; set; }
    }
}
