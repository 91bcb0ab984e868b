/*
 * Formats an order line as quantity, then x, a space and the name, so Quantity 2 and Name Fries
 * give 2x Fries; a null line gives an empty string.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
using MibeRex.Entities;

namespace AppCore.Converters
{
	public class OrderStatusProductNameValueConverter : MvxValueConverter<OrderStatusProduct, string>
	    {
		    protected override string Convert(OrderStatusProduct value, Type targetType, object parameter, CultureInfo culture)
			    => null == value ? string.Empty : $"{value.Quantity}x {value.Name}";
	    }
    }
