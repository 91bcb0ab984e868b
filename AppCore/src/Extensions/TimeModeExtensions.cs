/*
 * Turns a TimeMode into localized text. The mode is cast to its string form and matched
 * case-sensitively against "asap", "advance" and "manualfire"; any other value gives an empty
 * string. The Restaurant overload wraps the restaurant in a BindableRestaurant, or passes null,
 * and defers to the BindableRestaurant overload, which uses it only for the manual fire label.
 */
using MvvmCross.Localization;
using MibeRex.Entities;
using AppCore.ViewModels.Base;
using AppCore.ViewModels.Adapters;


namespace AppCore.Extensions
{
    public static class TimeModeExtensions
    {
        public static string GetFriendlyDescription(this TimeMode mode, IMvxLanguageBinder language, Restaurant restaurant)
        {
            var bindableRestaurant = (restaurant == null) ? null : new BindableRestaurant(restaurant, false);
            return mode.GetFriendlyDescription(language, bindableRestaurant);
        }
        public static string GetFriendlyDescription(this TimeMode mode, IMvxLanguageBinder language, BindableRestaurant restaurant)
        {
            switch ((string)mode)
            {
                case "asap":
                    return language.GetText("DisplayExtension_ASAP");
                case "advance":
                    return language.GetText("DisplayExtension_AdvanceMode");
                case "manualfire":
                    return DisplayExtensions.GetManualFireLabel(restaurant, language);
                default:
                    return string.Empty;
            }
        }
        public static string GetFriendlyTimeDescription(this TimeMode timeMode, System.DateTime? timeWanted, IMvxLanguageBinder language, Restaurant restaurant)
        {
            switch ((string)timeMode)
            {
                case "advance":
                    // An advance mode with a wanted time shows the abbreviated month, the day, "@"
                    // and the 12-hour time; without a wanted time the default advance text is
                    // used. Every other mode falls back to the plain description.
                    return (timeWanted == null) ? language.GetText("DisplayExtension_Advance_Default") : timeWanted.Value.ToString("MMM d @ h:mm tt" );
                default:
                    return timeMode.GetFriendlyDescription(language, restaurant);
            }
        }
    }
}
