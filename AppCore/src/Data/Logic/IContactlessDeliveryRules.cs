/*
 * Declares bindable contactless delivery settings: a checkbox threshold, instruction length limits
 * for the API and the user, and visibility flags for the input, checkbox and banner. It also holds
 * the banner texts and a call to record a banner view.
 */
using MvvmCross.ViewModels;
using MibeRex.Entities;

namespace AppCore.Data.Logic
{
    public interface IContactlessDeliveryRules : IMvxNotifyPropertyChanged
    {
        int CheckboxContactlessDeliveryThreshold { get; }

        int DeliveryInstructionsMaxApiLength { get; set; }

        int DeliveryInstructionsMaxUserLength { get; }

        bool ShowDeliveryInstructionsInput { get; }

        bool ShowCheckbox { get; }

        string ContactlessDeliveryInstructions { get; }

        bool ShowBanner { get; }

        string CheckboxBannerMessage { get; set; }

        string ManualBannerMessage { get; set; }

        string BannerMessage { get; }
        
        void RegisterBannerViewed();
    }
}
