/*
 * Tracks one delivery: its state, the driver's name and phone, the delivery service name and a
 * string id.
 */
namespace MibeRex.Entities
{
    public class Delivery
    {
        public DeliveryState Status { get; set; }
        public string DriverName { get; set; }
        public string DriverPhoneNumber { get; set; }
        public string DeliveryService { get; set; }
        public string Id { get; set; }
    }
}
