/*
 * A saved favourite with an id, name, vendor name and disabled flag.
 */
namespace MibeRex.Entities
{
    public class Fave
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string VendorName { get; set; }
        public bool Disabled { get; set; }
    }
}
