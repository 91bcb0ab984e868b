/*
 * Chooses the call-to-action text for the closest location. It uses the order text when the
 * restaurant supports online ordering and the menu text when it supports the national menu. It
 * uses the details text otherwise, or when no restaurant is bound.
 */
using System;
using System.Globalization;
using MvvmCross.Localization;
using MibeRex.Entities;

namespace AppCore.Converters
{
    public class ClosestLocationCallToActionValueConverter : LanguageValueConverterBase<Restaurant, string>
    {
        /// <summary>
        /// These indexes select entries from AvailableKeys, so their values must match that array's
        /// order.
        /// </summary>
        private readonly int DETAILS_INDEX = 0;
        private readonly int ORDER_INDEX = 1;
        private readonly int MENU_INDEX = 2;

        public ClosestLocationCallToActionValueConverter(IMvxLanguageBinder languageBinder) : base(languageBinder)
        {

        }

        protected override string Convert(Restaurant value, Type targetType, object parameter, CultureInfo culture)
        {
            var restaurant = value;

            if (restaurant == null)
                return Language.GetText(AvailableKeys[DETAILS_INDEX]);

            // Online ordering is checked first, so a restaurant that supports both gets the order
            // text.
            if (restaurant.SupportsOnlineOrdering)
                return Language.GetText(AvailableKeys[ORDER_INDEX]);

            if (restaurant.SupportsNationalMenu)
                return Language.GetText(AvailableKeys[MENU_INDEX]);

            return Language.GetText(AvailableKeys[DETAILS_INDEX]);
        }

        /// <summary>
        /// This is an expression-bodied property, so it builds a new array on each access.
        /// </summary>
        protected string[] AvailableKeys => new string[] {
            "Converter_ClosestLocationCallToAction_Details",
            "Converter_ClosestLocationCallToAction_Order",
            "Converter_ClosestLocationCallToAction_Menu"
        };
    }
}
