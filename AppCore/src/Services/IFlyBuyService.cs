/*
 * Declares FlyBuy calls for claiming a redemption code and fetching orders with a customer token,
 * plus generic hooks for messages and push tokens.
 */
using System.Threading.Tasks;
using AppCore.Data.Entities;

namespace AppCore.Services
{
    public interface IFlyBuyService
    {
        Task<FlyBuyOrderRedemptionPayload> ClaimRedemptionCodeAsync(string redemptionCode, string customerToken);
        void OnMessageReceived<T>(T data);
        void OnNewPushToken<T>(T token);
        Task FetchOrdersAsync(string customerToken);
    }
}
