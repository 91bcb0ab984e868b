namespace MibeRex.Entities
{
    /// <summary>
    /// A message from the basket's validation, such as an item removed because it is no longer sold.
    /// </summary>
    public class ValidationMessage
    {
        public ValidationCategory Category { get; set; }

        public string Message { get; set; }
    }
}
