/*
 * Outcome of a manual fire: a success flag, a status read from the member named message, and the
 * order status.
 */
using System.Runtime.Serialization;

namespace MibeRex.Entities
{
    [DataContract]
    public class ManualFireResult
    {
        [DataMember]
        public bool Success { get; set; }

        [DataMember(Name = "message")]
        public ManualFireStatus Status { get; set; }

        [DataMember]
        public OrderStatus Order { get; set; }
    }
}
