/*
 * DeliverMessage hands on a UserMessagePayload; how it is delivered is up to implementations.
 */
using AppCore.Data.Entities;

namespace AppCore.Messaging
{
    public interface IUserMessageCourier
    {
        void DeliverMessage(UserMessagePayload payload);
    }
}
