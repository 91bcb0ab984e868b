/*
 * Formats a decimal as a dollar price for display, and returns null for zero unless the bool
 * parameter is true.
 */
using System;
using System.Globalization;
using MvvmCross.Localization;

namespace AppCore.Converters
{
	public class PriceValueConverter : LanguageValueConverterBase
	    {

		    public PriceValueConverter(IMvxLanguageBinder languageBinder)
			    : base(languageBinder)
		    {
               
		    }

		    public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
			    => ConvertToPriceString(value, null != parameter && (bool)parameter);

		    /// <summary>
		    /// The value must be a boxed decimal for the cast to work. For example, 3.5m gives
		    /// $3.50, and 0m gives null when formatZeroPrice is false.
		    /// </summary>
		    protected string ConvertToPriceString(object value, bool formatZeroPrice)
		    {
			    var price = (decimal)value;

			    if(price == 0.00M && !formatZeroPrice)
				    return null;

			    return price.ToString("$0.00");
		    }
	    }
    }
