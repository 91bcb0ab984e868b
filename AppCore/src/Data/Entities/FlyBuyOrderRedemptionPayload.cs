/*
 * Holds a customer token string and an order id string as one payload.
 */
namespace AppCore.Data.Entities
{
    public class FlyBuyOrderRedemptionPayload
    {
        public string FlyBuyCustomerToken { get; set; }
        public string OrderId { get; set; }
    }
}
