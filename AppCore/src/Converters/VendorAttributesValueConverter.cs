/*
 * Builds one line of vendor status text, joined by a localized separator, from a Restaurant or a
 * BindableRestaurant. It adds availability notes chosen by the app's PrimarilyOrderingEnabled
 * setting, then the names of supported delivery modes, then the vendor's own Attributes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AppCore.Configuration;
using AppCore.Extensions;
using AppCore.ViewModels.Adapters;
using MvvmCross.Localization;
using MibeRex.Entities;

namespace AppCore.Converters
{
	public class VendorAttributesValueConverter : LanguageValueConverterBase
	{
		private readonly IAppConfiguration _configuration;

		public VendorAttributesValueConverter(IAppConfiguration configuration, IMvxLanguageBinder language)
			: base(language)
		{
			_configuration = configuration;
		}

		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			BindableRestaurant vendor = null;
			// A plain Restaurant is wrapped in a BindableRestaurant so that both input types go
			// through the same checks below.
			if (value is BindableRestaurant)
				vendor = (BindableRestaurant)value;
			else if (value is Restaurant)
				vendor = new BindableRestaurant((Restaurant)value, false);
			
			var attributes = new List<string>();

			if (!vendor.SupportsOnlineOrdering)
			{
				// A vendor without online ordering gets a not-available note only when
				// PrimarilyOrderingEnabled is set; otherwise nothing is added at this step.
				if (_configuration.PrimarilyOrderingEnabled)
					attributes.Add(Language.GetText ("VendorAttributesValueConverter_NotAvailable"));
			} 
			else
			{
				if (!vendor.IsAvailable)
				{
					attributes.Add (Language.GetText ("VendorAttributesValueConverter_TempNotAvailable"));
				} 
				else if (!_configuration.PrimarilyOrderingEnabled && vendor.SupportsOnlineOrdering)
				{
					attributes.Add (Language.GetText ("VendorAttributesValueConverter_Available"));
				}

				var modeNames = vendor.GetSupportedDeliveryModes().Select(mode => mode.GetFriendlyDescription(vendor)).ToList();
				// A single mode is wrapped in the Single template, several modes are each added as
				// separate items, and zero modes add nothing.
				if (modeNames.Count == 1)
					attributes.Add(string.Format(Language.GetText ("VendorAttributesValueConverter_Single"), modeNames.Single()));
				else
					attributes.AddRange(modeNames);
			}
			
			if (null != vendor.Attributes && vendor.Attributes.Any())
				attributes.AddRange(vendor.Attributes);

			return string.Join(Language.GetText ("VendorAttributesValueConverter_Separator"), attributes);
		}
	}
}
