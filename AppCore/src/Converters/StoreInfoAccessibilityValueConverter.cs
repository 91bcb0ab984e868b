/*
 * Builds a localized accessibility string for a store row by passing the restaurant's Name into
 * the FindLocations_Ada_StoreInformation text; a null restaurant gives an empty string.
 */
using System;
using System.Globalization;
using AppCore.ViewModels.Adapters;
using MvvmCross.Localization;

namespace AppCore.Converters
{
	public class StoreInfoAccessibilityValueConverter :
	    LanguageValueConverterBase<BindableRestaurant, string>
	    {
		    public StoreInfoAccessibilityValueConverter(IMvxLanguageBinder binder) : base(binder)
			    { }

		    protected override string Convert(
			    BindableRestaurant value,
			    Type targetType,
			    object parameter,
			    CultureInfo culture)

			    => value == null ? string.Empty : Language.GetText("FindLocations_Ada_StoreInformation", value.Name);
	    }
    }
