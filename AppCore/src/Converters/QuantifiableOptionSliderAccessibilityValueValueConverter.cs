/*
 * Turns any bound slider value into its ToString text for accessibility; null passes through as
 * null.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;

namespace AppCore.Converters
{
	public class QuantifiableOptionSliderAccessibilityValueValueConverter : MvxValueConverter
	    {
		    public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		    {
			    if(value == null)
				    return null;
				
			    return value.ToString();
		    }
	    }
    }
