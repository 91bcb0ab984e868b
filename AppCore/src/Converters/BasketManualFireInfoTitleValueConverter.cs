/*
 * Produces the localized heading for a basket's manual-fire info. A null basket gives an empty
 * string; otherwise the basket's friendly time description is inserted into the "ManualFire_About"
 * text.
 */
using System;
using System.Globalization;
using AppCore.Extensions;
using MvvmCross.Localization;
using MibeRex.Entities;

namespace AppCore.Converters
{
    public class BasketManualFireInfoTitleValueConverter : LanguageValueConverterBase<Basket, string>
    {
        public BasketManualFireInfoTitleValueConverter(IMvxLanguageBinder languageBinder) : base(languageBinder)
        {

        }

        protected override string Convert(Basket value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value == null)
                return string.Empty;

            // The parameter is cast to Restaurant with as, so a missing or differently typed
            // parameter reaches GetFriendlyTimeDescription as null.
            string friendlyTimeDescription = value.GetFriendlyTimeDescription(Language, parameter as Restaurant);

            return Language.GetText("ManualFire_About", friendlyTimeDescription);
        }
    }
}
