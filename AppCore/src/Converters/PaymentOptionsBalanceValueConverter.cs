/*
 * Puts a label in front of a formatted price. The label is the string parameter when that is
 * non-empty, and otherwise the localized PaymentOptions_Remaining text.
 */
using System;
using System.Globalization;
using MvvmCross.Localization;

namespace AppCore.Converters
{
	public class PaymentOptionsBalanceValueConverter : PriceValueConverter
	    {
		    public PaymentOptionsBalanceValueConverter(IMvxLanguageBinder languageBinder) : base(languageBinder)
		    {
		    }

		    public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		    {
				var remaining = parameter as string;

				if (string.IsNullOrEmpty(remaining))
					remaining = Language.GetText("PaymentOptions_Remaining");

			    // Zero is always formatted here, so a zero balance with the parameter Left gives
			    // Left $0.00 rather than null.
			    return remaining + " " + ConvertToPriceString(value, true);
		    }
	    }
    }
