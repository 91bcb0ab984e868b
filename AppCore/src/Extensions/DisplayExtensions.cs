/*
 * Builds user-facing text for basket timing, manual-fire labels, order states and country names.
 * It uses localized strings from the language binder and vendor custom labels where they exist.
 */
using System;
using AppCore.ViewModels.Adapters;
using Humanizer;
using MvvmCross;
using MvvmCross.Localization;
using MibeRex.Entities;

namespace AppCore.Extensions
{
	public static class DisplayExtensions
	{
		public static string GetFriendlyTimeDescription(this Basket basket, IMvxLanguageBinder language, Restaurant restaurant)
		{
			// The cast to object allows type patterns with `when` guards, which compare against
			// the TimeMode instances by ==. A TimeMode that is neither ASAP nor Advance goes to
			// the default branch.
			switch ((object)basket.TimeMode)
			{
				case TimeMode m when m == TimeMode.ASAP:
					var minutes = 0;
					if ((minutes = basket.LeadTimeEstimateMinutes) > 0)
					{
						var minutesText = language.GetText("DisplayExtension_Abbreviated_Minutes_Singular");
						// The unit text is pluralized through Humanizer only for estimates above
						// one minute; the `true` argument tells it the input is already singular.
						if(minutes > 1) minutesText = minutesText.Pluralize(true);

						return language.GetText("DisplayExtensions_ASAP_Estimated",
							minutes, minutesText);
					};
					return !(minutes > 0) ? language.GetText("DisplayExtension_ASAP"): null;
				case TimeMode m when m == TimeMode.Advance && basket.TimeWanted.HasValue:
					// This format gives the abbreviated month, the day and a 12-hour time with the
					// AM/PM designator, all in the current culture.
					return basket.TimeWanted.Value.ToString("MMM d @ h:mm tt");
				case TimeMode m when m == TimeMode.Advance && !basket.TimeWanted.HasValue:
					return language.GetText("DisplayExtension_Advance_Default");
				default: 
					return basket.TimeMode.GetFriendlyDescription(language, restaurant);
			}
		}

		public static string GetManualFireLabel(this Restaurant vendor, IMvxLanguageBinder language)
		{
			// A null vendor stays null. The BindableRestaurant overload's `?.` chain then falls
			// back to the localized name.
			var bindableVendor = vendor == null ? null : new BindableRestaurant(vendor);
			return bindableVendor.GetManualFireLabel(language);
		}
		
		public static string GetManualFireLabel(this BindableRestaurant vendor, IMvxLanguageBinder language) => vendor?.Labels?.GetCustomLabel("manual_fire_label") ?? language.GetText("ManualFire_Name");

		public static string GetAboutManualFire(this Restaurant vendor, IMvxLanguageBinder language)
		{
			var manualFireName = vendor.GetManualFireLabel(language);
			return language.GetText("ManualFire_About", manualFireName);
		}

		public static string GetFriendlyDescription(this OrderState orderState, IMvxLanguageBinder language, Restaurant restaurant)
		{
			switch ((string)orderState)
			{
				case"completed": 
					return language.GetText("DisplayExtension_OrderState_Completed");
				case "canceled":
					return language.GetText("DisplayExtension_OrderState_Canceled");
				case "pending manual fire":
					var prefix = language.GetText("ManualFire_NamePrefix") ?? string.Empty;
					// The space is added only when a prefix exists, so an empty prefix leaves just
					// the label.
					if (!string.IsNullOrEmpty(prefix)) prefix += " ";
					return prefix + restaurant.GetManualFireLabel(language);
				default:
					return language.GetText("DisplayExtension_OrderState_InProgress");
			}
		}

		public static string GetFullCountryName(this string countryCode)
		{
			if (string.IsNullOrEmpty(countryCode)) return string.Empty;
			try
			{
				// RegionInfo accepts region codes such as "FR" and gives a display name such as
				// "France". An unknown code throws, and the catch returns the input unchanged.
				var region = new System.Globalization.RegionInfo(countryCode);
				return region.DisplayName;
			}
			catch (Exception)
			{
				return countryCode;
			}
		}
	}
}
