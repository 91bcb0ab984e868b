/*
 * Holds the collection of deliveries, each with its state and driver details.
 */
using System.Collections.Generic;

namespace MibeRex.Entities
{
    public class DeliveryStatus
    {
        public IEnumerable<Delivery> Deliveries { get; set; }
    }
}
