/*
 * Builds two lines of delivery information: a localized minimum-order line, then the restaurant's
 * DeliveryArea text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MvvmCross.Localization;
using MibeRex.Entities;

namespace AppCore.Converters
{
	public class RestaurantDeliveryValueConverter : LanguageValueConverterBase<Restaurant, string>
    {
        public RestaurantDeliveryValueConverter(IMvxLanguageBinder language) : base(language)
        { }

		protected override string Convert(Restaurant value, Type targetType, object parameter, CultureInfo culture)
			{
				// A minimum of zero shows the localized None text. Otherwise the $0.## format
				// drops trailing zeros, so 15 gives $15 and 7.5 gives $7.5.
				var minimum = value.MinimumDeliveryOrder == 0 ? Language.GetText("RestaurantDeliveryConverter_None") : value.MinimumDeliveryOrder.ToString("$0.##");

				return string.Join(Environment.NewLine, new List<string>
				{
					string.Format(Language.GetText("RestaurantDeliveryConverter_Minimum"), minimum),
					value.DeliveryArea
				});
			}
	    }
    }
