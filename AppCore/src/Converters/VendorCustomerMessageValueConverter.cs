/*
 * Shows a restaurant's customer message from the GetCustomerMessage extension, or an empty string
 * when no restaurant is bound.
 */
using System;
using System.Globalization;
using AppCore.Extensions;
using MvvmCross.Converters;
using MibeRex.Entities;

namespace AppCore.Converters
{
	public class VendorCustomerMessageValueConverter : MvxValueConverter<Restaurant, string>
	    {
		    protected override string Convert(Restaurant value, Type targetType, object parameter, CultureInfo culture)
		    {
			    if(null == value)
				    return string.Empty;

			    return value.GetCustomerMessage();
		    }
	    }
    }
