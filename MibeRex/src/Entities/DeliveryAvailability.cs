/*
 * Whether delivery is possible, with a message explaining the answer.
 */
namespace MibeRex.Entities
{
    public class DeliveryAvailability
    {
        public bool CanDeliver { get; set; }
        public string Message { get; set; }
    }
}
