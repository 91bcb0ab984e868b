/*
 * A stored delivery address with building, street, city, zip code, phone number and free-text
 * special instructions.
 */
namespace MibeRex.Entities
{
    public class DeliveryAddress
    {
        public long Id { get; set; }
        public string Building { get; set; }
        public string StreetAddress { get; set; }
        public string City { get; set; }
        public string ZipCode { get; set; }
        public string SpecialInstructions { get; set; }
        public string PhoneNumber { get; set; }
    }
}
