/*
 * Carries one flag telling whether a pin is required.
 */
namespace MibeRex.Entities
{
    public class BinValidation
    {
        public bool IsPinRequired { get; set; }
    }
}
