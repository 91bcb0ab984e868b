/*
 * Builds the dispatch info title. It inserts the friendly description of the "dispatch" delivery
 * mode, described for the bound restaurant, into the localized "PlaceOrder_AboutDispatch" text.
 * The restaurant is passed through even when it is null.
 */
using System;
using System.Globalization;
using AppCore.Extensions;
using MvvmCross.Localization;
using MibeRex.Entities;

namespace AppCore.Converters
{
    public class DispatchInfoTitleValueConverter : LanguageValueConverterBase<Restaurant, string>
    {
        public DispatchInfoTitleValueConverter(IMvxLanguageBinder languageBinder) : base(languageBinder)
        {
            
        }

        protected override string Convert(Restaurant value, Type targetType, object parameter, CultureInfo culture) =>
            Language.GetText("PlaceOrder_AboutDispatch", DeliveryModeExtensions.GetFriendlyDescription(StringExtensions.ToEntityType<DeliveryMode>("dispatch"), value));
    }
}
