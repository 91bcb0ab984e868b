/*
 * Four boolean flags for a customer's contact and receipt preferences.
 */
namespace MibeRex.Entities
{
    public class ContactOptions
    {
        public bool OptIn { get; set; }
        public bool Upsell { get; set; }
        public bool EmailReceipts { get; set; }
        public bool FollowUps { get; set; }
    }
}
