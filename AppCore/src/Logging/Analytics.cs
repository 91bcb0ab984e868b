/*
 * Declares analytics engines that log transactions, basket additions, screen hits and events, and
 * a dispatcher that is itself an engine and accepts more engines.
 */
using MibeRex.Entities;

namespace AppCore.Logging
{
    public interface IAnalyticsEngine
    {
        void LogTransaction(OrderStatus order, Basket basket, Restaurant restaurant);

        void LogAddItemToBasket(Basket currentBasket, long productId);

        void LogScreenHit(string name);

        void LogEvent(string category, string action, string label, decimal? value = null);
    }

    public interface IAnalyticsDispatcher : IAnalyticsEngine
    {
        void AddAnalayticsEngine(IAnalyticsEngine engine);
    }
}
