/*
 * Holds a coupon code together with a readable description.
 */
namespace MibeRex.Entities
{
    public class Coupon
    {
        public string CouponCode { get; set; }
        public string Description { get; set; }
    }
}
