/*
 * Binds an OrderState to its localized friendly description through the GetFriendlyDescription
 * extension. The converter parameter is passed on as a Restaurant when it is one, and as null
 * otherwise.
 */
using System;
using System.Globalization;
using AppCore.Extensions;
using MvvmCross.Localization;
using MibeRex.Entities;

namespace AppCore.Converters
{
	public class OrderStatusDescriptionValueConverter : LanguageValueConverterBase<OrderState, string>
	    {
		    public OrderStatusDescriptionValueConverter(IMvxLanguageBinder languageBinder)
			    : base(languageBinder)
			    { }

		    protected override string Convert(OrderState value, Type targetType, object parameter, CultureInfo culture)
			    => value.GetFriendlyDescription (Language, parameter as Restaurant);
	    }
    }
