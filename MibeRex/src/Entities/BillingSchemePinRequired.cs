/*
 * Carries one flag telling whether a pin is required.
 */
namespace MibeRex.Entities
{
    public class BillingSchemePinRequired
    {
        public bool PinRequired { get; set; }
    }
}
