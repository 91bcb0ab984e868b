/*
 * Chooses the call-to-action text for order setup. When no restaurant is bound, it uses the
 * search-location text, and otherwise the begin-order text.
 */
using MvvmCross.Converters;
using MvvmCross.Localization;
using MibeRex.Entities;
using System;
using System.Globalization;

namespace AppCore.Converters
{
	public class OrderSetupCallToActionTextValueConverter :  MvxValueConverter<Restaurant, string>
	{
		private IMvxLanguageBinder _languageBinder;

		public OrderSetupCallToActionTextValueConverter(IMvxLanguageBinder languageBinder)
		{
			_languageBinder = languageBinder;
		}

		protected override string Convert(Restaurant value, Type targetType, object parameter, CultureInfo culture)
		{
			var key = (value == null) ? "OrderSetup_SearchLocation" : "OrderSetup_BeginOrder";

			return _languageBinder.GetText(key);
		}
	}
}
