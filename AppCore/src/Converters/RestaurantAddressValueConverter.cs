/*
 * Formats a Restaurant as a multi-line address: the street, then City, State Zip, then the cross
 * street when it is not blank, all joined with Environment.NewLine.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MvvmCross.Converters;
using MibeRex.Entities;

namespace AppCore.Converters
{
	public class RestaurantAddressValueConverter : MvxValueConverter<Restaurant, string>
	    {
		    protected override string Convert(Restaurant value, Type targetType, object parameter, CultureInfo culture)
		    {
			    // For example, City Springfield, State IL and Zip 62701 give the line Springfield,
			    // IL 62701.
			    var lines = new List<string>
				    {
					    value.StreetAddress,
					    $"{value.City}, {value.State} {value.Zip}",
				    };

			    if(!string.IsNullOrWhiteSpace (value.CrossStreet))
				    lines.Add (value.CrossStreet);

			    return string.Join (Environment.NewLine, lines);
		    }
	    }
    }
