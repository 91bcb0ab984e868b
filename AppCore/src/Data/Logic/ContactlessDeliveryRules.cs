/*
 * Decides how delivery instruction input, a checkbox and a banner appear, based on the instruction
 * length the API allows. A limit of zero hides the input and the banner. A limit of 50 or more
 * also shows the checkbox, and the checkbox's fixed text then takes room from what the user may
 * type. Banner visibility also depends on the state manager.
 */
using MvvmCross.Localization;
using MvvmCross.ViewModels;

using AppCore.Services;

namespace AppCore.Data.Logic
{
    public class ContactlessDeliveryRules : MvxNotifyPropertyChanged, IContactlessDeliveryRules
    {
        public int DeliveryInstructionsMaxApiLength { get; set; } = NoInstructions;
        public const int NoInstructions = 0;
        private const int MinimumCheckboxInstructionLength = 50;
        private IMvxLanguageBinder _language;
        private IStateManager _stateManager;

        public ContactlessDeliveryRules(IStateManager stateManager, IMvxLanguageBinder language)
        {
            _language = language;
            _stateManager = stateManager;
        }
        public int CheckboxContactlessDeliveryThreshold => MinimumCheckboxInstructionLength;

        /// <summary>
        /// Example: if the localized text plus its leading space is 40 characters, a limit of 128
        /// leaves 88 for the user; below 50 the full limit is kept.
        /// </summary>
        public int DeliveryInstructionsMaxUserLength
            => ShowCheckbox ? DeliveryInstructionsMaxApiLength - ContactlessDeliveryInstructions.Length : DeliveryInstructionsMaxApiLength;

        public bool ShowDeliveryInstructionsInput => DeliveryInstructionsMaxApiLength != NoInstructions;

        public bool ShowCheckbox => DeliveryInstructionsMaxApiLength >= CheckboxContactlessDeliveryThreshold;

        public string ContactlessDeliveryInstructions => $" {_language.GetText("ContactlessDeliveryRules_SpecialInstructions")}";

        public bool ShowBanner => ShowDeliveryInstructionsInput && _stateManager.ShowContactlessDeliveryBanner;

        public string CheckboxBannerMessage { get; set; }

        public string ManualBannerMessage { get; set; }

        public string BannerMessage => ShowCheckbox ? CheckboxBannerMessage : ManualBannerMessage;

        /// <summary>
        /// Records the view only while the banner is showing, then raises ShowBanner because its
        /// value reads state manager data that this call may change.
        /// </summary>
        public void RegisterBannerViewed()
        {
            if (!ShowBanner)
                return;

            _stateManager.RegisterContactlessDeliveryBannerViewed();
            RaisePropertyChanged(() => ShowBanner);
        }
    }
}
