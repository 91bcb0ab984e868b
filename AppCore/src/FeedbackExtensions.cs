/*
 * Builds a feedback link by adding a query string to the configured feedback address, with order,
 * restaurant and guest details when they are available. A null or empty configured address gives
 * an empty string. GetFeedbackUrl collects the pairs and createUrl joins them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppCore.Extensions;
using AppCore.ViewModels.Base;
using MibeRex.Entities;

namespace AppCore
{
    internal static class FeedbackExtensions
    {
        public static string GetFeedbackUrl(this ViewModelBase viewModel, OrderStatus order = null, Restaurant restaurant = null)
        {
            if (string.IsNullOrEmpty(viewModel.Configuration.FeedbackUrl))
                return string.Empty;

            var parameters = new Dictionary<string, string>
            {
                { "gateway", "FullOLO" }
            };

            if (order != null)
            {
                parameters.Add("id", order.OloId);
                // Only an exact lowercase "curbside" maps to 1; any other mode, null included,
                // maps to 2.
                parameters.Add("deliverymethod", order.DeliveryMode == "curbside" ? "1" : "2");
                // The "##.00" format drops a zero integer part: 12.5 gives "12.50", and 0.5 gives
                // ".50".
                parameters.Add("total", order.Total.ToString("##.00").Left(5));
            }

            if (restaurant != null)
            {
                parameters.Add("vendorextref", restaurant.ExternalReference.Replace(" ", string.Empty).Left(5));
            }

            // 1 when CurrentUser is null, otherwise 2.
            parameters.Add("isguest", viewModel.CurrentUser == null ? "1" : "2");

            return createUrl(viewModel.Configuration.FeedbackUrl, parameters);
        }

        private static string createUrl(string url, IDictionary<string, string> parameters = null)
        {
            if (parameters == null)
                parameters = new Dictionary<string, string>();

            var stringArguments = string.Join("&",
                                              parameters
                                                  .Select(
                                                      par => $"{par.Key}={Uri.EscapeUriString(par.Value)}"));
            // Leading slashes are trimmed from the address, and values are escaped but keys are
            // not. An empty dictionary leaves the result ending in a bare "?".
            return url.TrimStart('/') + "?" + stringArguments;
        }
    }
}
