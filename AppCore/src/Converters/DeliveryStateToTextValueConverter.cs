/*
 * Turns a delivery state into the localized title of its dispatch step by looking up text keys
 * through a language binder.
 */
using System;
using System.Globalization;
using MvvmCross.Localization;
using MibeRex.Entities;

namespace AppCore.Converters
{
    public class DeliveryStateToTextValueConverter : LanguageValueConverterBase<DeliveryState, string>
    {
        /// <summary>
        /// The binder is handed to the base class, which exposes it as Language for the key lookups
        /// below.
        /// </summary>
        public DeliveryStateToTextValueConverter(IMvxLanguageBinder language) : base(language)
        {

        }

        protected override string Convert(DeliveryState value, Type targetType, object parameter, CultureInfo culture)
        {
            // Each delivery state maps to a step title. An unknown state is shown as in progress,
            // and a canceled state shows the error title.
            switch ((string)value)
            {
                // String cases match exact text, so a state with other spelling or casing falls to
                // the default.
                case DeliveryState.Canceled:
                    return Language.GetText("DispatchStep_Error_Title");
                case DeliveryState.Delivered:
                    return Language.GetText("DispatchStep_DeliveryFinished_Title");
                case DeliveryState.Pending:
                    return Language.GetText("DispatchStep_Prepare_Title");
                case DeliveryState.DeliveryInProgress:
                    return Language.GetText("DispatchStep_DeliveryInProgress_Title");
                case DeliveryState.PickupInProgress:
                    return Language.GetText("DispatchStep_Pickup_Title");
                default:
                    // This reuses the in-progress key, so an unrecognized state reads the same as
                    // DeliveryInProgress.
                    return Language.GetText("DispatchStep_DeliveryInProgress_Title");
            }
        }
    }
}
