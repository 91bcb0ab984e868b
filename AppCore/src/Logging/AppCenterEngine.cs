/*
 * Sends analytics to App Center through Analytics.TrackEvent, turning each call into an event name
 * plus a string-to-string property dictionary. Screen hits, purchases, add-to-cart actions and
 * generic events each have their own event shape. Purchases and add-to-cart share
 * CreateProductDictionary for product details, and the currency is always USD.
 */
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using MibeRex.Entities;
using System.Linq;
using System.Collections.Generic;

namespace AppCore.Logging
{
    public class AppCenterEngine : IAnalyticsEngine
    {
        const string ScreenHitEvent = "ScreenHit";
        const string ScreenKey = "Screen";
        const string TransactionIdKey = "TransactionId";
        const string ValueKey = "Value";
        const string TaxKey = "Tax";
        const string CurrencyKey = "Currency";
        const string CurrencyValue = "USD";
        const string LocationKey = "Location";
        const string EcommercePurchaseEvent = "EcommercePurchase";
        const string AddToCartEvent = "AddToCart";
        const string ActionKey = "Action";

        const string ItemNameKey = "ItemName";
        const string ItemIdKey = "ItemId";
        const string PriceKey = "Price";
        const string QuantityKey = "Quantity";

        public AppCenterEngine()
        {
        }

        public void LogScreenHit(string name)
        {
            Analytics.TrackEvent(ScreenHitEvent, new Dictionary<string, string> {
                { ScreenKey, name }
            });
        }

        /// <summary>
        /// A purchase event carries the transaction id, total, tax, currency and location, plus one
        /// entry per basket product.
        /// </summary>
        public void LogTransaction(OrderStatus order, Basket basket, Restaurant restaurant)
        {
            var customProperties = new Dictionary<string, string> {
                { TransactionIdKey, order.OloId },
                { ValueKey, order.Total.ToString() },
                { TaxKey, basket.SalesTax.ToString() },
                { CurrencyKey, CurrencyValue },
                { LocationKey, order.VendorName }
            };

            // Numbering starts at 1, so a basket with two products adds the keys Item1 and Item2.
            // Each holds the product dictionary serialized to JSON, because property values must
            // be strings.
            var itemCount = 1;
            foreach (var product in basket.Products)
            {
                var itemInformation = JsonConvert.SerializeObject(CreateProductDictionary(product));
                customProperties.Add($"Item{itemCount}", itemInformation);
                itemCount++;
            }

            Analytics.TrackEvent(EcommercePurchaseEvent, customProperties);
        }

        public void LogAddItemToBasket(Basket currentBasket, long productId)
        {
            // Matches on ProductId. If the basket has no product with that id, nothing is tracked.
            var product = currentBasket.Products.FirstOrDefault(x => x.ProductId == productId);
            if (product == null)
                return;
            Analytics.TrackEvent(AddToCartEvent, CreateProductDictionary(product));
        }

        public void LogEvent(string category, string action, string label, decimal? value)
        {
            // With a blank label, the action becomes the value under the key "Action". For
            // example, LogEvent("Menu", "Open", null) tracks event "Menu" with {"Action": "Open"}.
            if (string.IsNullOrWhiteSpace(label))
            {
                label = action;
                action = ActionKey;
            }
            // The action is used as the property key. If the action is "Value" and a value is also
            // passed, the second Add throws ArgumentException for the duplicate key.
            var properties = new Dictionary<string, string> {
                { action, label }
            };
            if (value.HasValue)
                properties.Add(ValueKey, value.ToString());

            Analytics.TrackEvent(category, properties);
        }

        /// <summary>
        /// ItemId comes from Id, while LogAddItemToBasket finds the product by ProductId.
        /// </summary>
        private IDictionary<string, string> CreateProductDictionary(BasketProduct basketProduct)
        {
            return new Dictionary<string, string>
            {
                { ItemNameKey, basketProduct.Name },
                { ItemIdKey, basketProduct.Id.ToString() },
                { PriceKey, basketProduct.BaseCost.ToString() },
                { CurrencyKey, CurrencyValue },
                { QuantityKey, basketProduct.Quantity.ToString() }
            };
        }
    }
}
