/*
 * Fans analytics calls out to a list of engines. Engines are registered through
 * AddAnalayticsEngine. Each Log method forwards its arguments unchanged to every registered
 * engine, in the order they were added. With no engines registered, the calls do nothing.
 */
using MibeRex.Entities;
using System.Collections.Generic;

namespace AppCore.Logging
{
    public class AnalyticsDispatcher : IAnalyticsDispatcher, IAnalyticsEngine
    {
        /// <summary>
        /// Starts empty and only grows; engines are never removed.
        /// </summary>
        List<IAnalyticsEngine> _engines = new List<IAnalyticsEngine>();

        public AnalyticsDispatcher()
        {
        }

        public void AddAnalayticsEngine(IAnalyticsEngine engine)
        {
            // Null engines are skipped. Duplicates are not checked, so an engine added twice
            // receives every call twice.
            if (engine != null)
                _engines.Add(engine);
        }

        public void LogEvent(string category, string action, string label, decimal? value = null)
        {
            foreach (var engine in _engines)
                engine.LogEvent(category, action, label, value);
        }

        public void LogScreenHit(string name)
        {
            foreach (var engine in _engines)
                engine.LogScreenHit(name);
        }

        public void LogTransaction(OrderStatus order, Basket basket, Restaurant restaurant)
        {
            foreach (var engine in _engines)
                engine.LogTransaction(order, basket, restaurant);
        }

        public void LogAddItemToBasket(Basket currentBasket, long productId)
        {
            foreach (var engine in _engines)
                engine.LogAddItemToBasket(currentBasket, productId);
        }
    }
}
