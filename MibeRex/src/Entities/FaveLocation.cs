/*
 * A favourite location, linked to a vendor by id and name.
 */
namespace MibeRex.Entities
{
    public class FaveLocation
    {
        public long Id { get; set; }
        public long VendorId { get; set; }
        public string VendorName { get; set; }
    }
}
