/*
 * Maps delivery modes, which are compared and switched on as strings, to validity checks, calendar
 * types, display labels and manual-fire instructions. Each label lookup tries a vendor or brand
 * custom label first and then falls back to localized text from the language binder. The overloads
 * without a BindableRestaurant all end up in the BindableRestaurant overload.
 */
using MibeRex.Entities;
using System.Linq;
using AppCore.ViewModels.Adapters;
using MvvmCross;
using MvvmCross.Localization;

namespace AppCore.Extensions
{
	public static class DeliveryModeExtensions
	{
		public static bool IsValid(this DeliveryMode mode) => DeliveryMode.ValidDeliveryModes.Any(deliveryMode => deliveryMode == mode);

		/// <summary>
		/// "multidelivery" is the synthetic mode built by BrandExtensions.GetDeliveryModes when a
		/// brand has more than one of delivery and dispatch.
		/// </summary>
		public static bool InMultiDelivery(this DeliveryMode mode) => mode == DeliveryMode.Delivery || mode == DeliveryMode.Dispatch || mode == "multidelivery";
		
		public static CalendarType ToCalendarType(this DeliveryMode mode)
		{
			switch ((string)mode)
			{
				// Curbside is the only mode whose calendar name differs from the mode string.
				// Pickup and any unknown mode fall through to "business".
				case "curbside": return "curbsidepickup";
				case "drivethru": return "drivethru";
				case "delivery": return "delivery";
				case "dispatch": return "dispatch";
				case "dinein": return "dinein";
				default: return "business";
			}
		}

		/// <summary>
		/// The cast is needed because a bare null would match both the Restaurant and
		/// BindableRestaurant overloads.
		/// </summary>
		public static string GetFriendlyDescription(this DeliveryMode mode) => mode.GetFriendlyDescription((BindableRestaurant)null);

		public static string GetFriendlyDescription(this DeliveryMode mode, Restaurant vendor) => mode.GetFriendlyDescription(vendor == null ? null : new BindableRestaurant(vendor));

		public static string GetFriendlyDescription(this DeliveryMode mode, Brand brand, IMvxLanguageBinder language)
		{
			// "multidelivery" has no brand entry of its own, so its label is taken from the
			// brand's Delivery entry. SingleOrDefault throws if the brand lists the same mode
			// twice.
			var brandInfo = brand?.DeliveryModes?.SingleOrDefault(deliveryMode => deliveryMode.Type == (mode == "multidelivery" ? (DeliveryMode)DeliveryMode.Delivery : mode))?.Label;
			if (string.IsNullOrEmpty(brandInfo))
			{
				var defaultDelivery = language.GetText("DisplayExtension_Delivery_Default");
				// When the brand has no label, "multidelivery" takes the default delivery text,
				// and other modes take the vendorless description.
				brandInfo = mode == "multidelivery" ? defaultDelivery : mode.GetFriendlyDescription();
			}
			return brandInfo;
		}

		public static string GetFriendlyDescription(this DeliveryMode mode, BindableRestaurant vendor)
		{
			// The language binder is resolved from the MvvmCross container on every call, not
			// passed in.
			var language = Mvx.Resolve<IMvxLanguageBinder>();
			switch ((string)mode)
			{
				case "curbside":
					return vendor?.Labels?.GetCustomLabel("handoffmode_curbside") ?? language.GetText("DisplayExtension_Curbside_Default");
				case "multidelivery":
				case "delivery":
					return vendor?.Labels?.GetCustomLabel("handoffmode_delivery") ?? language.GetText("DisplayExtension_Delivery_Default");
				case "pickup":
					return vendor?.Labels?.GetCustomLabel("handoffmode_pickup") ?? language.GetText("DisplayExtension_Pickup_Default");
				case "dispatch":
					// Dispatch has its own custom label key but falls back to the generic delivery
					// text.
					return vendor?.Labels?.GetCustomLabel("handoffmode_dispatch") ?? language.GetText("DisplayExtension_Delivery_Default");
				case "drivethru":
					return vendor?.Labels?.GetCustomLabel("handoffmode_drivethru") ?? language.GetText("DisplayExtension_DriveThru_Default");
				case "dinein":
					return vendor?.Labels?.GetCustomLabel("handoffmode_dinein") ?? language.GetText("DisplayExtension_DineIn_Default");
				// An unrecognized mode is shown as its raw string.
				default: return mode?.ToString() ?? DeliveryMode.Empty;
			}
		}

		public static string GetManualFireInstructions(this DeliveryMode mode, Restaurant vendor, IMvxLanguageBinder language)
		{
			var defaultText = language.GetText("ManualFire_Instructions");
			switch ((string)mode)
			{
				// Only pickup and drivethru have vendor-specific instruction labels; all other
				// modes get the default manual-fire text.
				case "pickup":
					return vendor?.Labels?.GetCustomLabel("thanks_pickupinstructions") ?? defaultText;
				case "drivethru":
					return vendor?.Labels?.GetCustomLabel("thanks_drivethru_instructions") ?? defaultText;
				default: return defaultText;
			}
		}
	}
}
