/*
 * Shows the user's saved delivery addresses and returns the one they pick as this screen's result.
 * Initialize loads the list and the brand's delivery-instructions length limit into the shared
 * contactless-delivery rules object, then sets up the sub view model from the parameters stored by
 * Prepare, so Prepare must run first. Adding opens a child screen, and a newly created address is
 * returned at once as if it had been selected. Deleting asks for confirmation, calls the service,
 * and only then removes the item locally. It publishes an index so the view can place focus
 * afterwards.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AppCore.Configuration;
using AppCore.Data.Logic;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Base;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MibeRex.Entities;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace AppCore.ViewModels.User
{
    public class DeliveryAddressesViewModel : ViewModelBase, IReturn<DeliveryAddress>, IMvxViewModel<DeliveryAddressesViewModel.NavigationParameters>
    {
        public class NavigationParameters : SubViewModelParametersBase { }

        private NavigationParameters _parameters;
        private bool _isEditing = false;
        private readonly IUserService _userService;
        private readonly ISearchService _searchService;
        private IContactlessDeliveryRules _contactlessDeliveryRules;
        private ObservableCollection<DeliveryAddress> _deliveryAddresses;
        private ICommand _toggleEditModeCommand;
        private ICommand _addNewDeliveryAddressCommand;
        private bool _isDeletingDeliveryAddress;
        private ICommand _registerDeliveryBannerDisplayedCommand;
        private IMvxAsyncCommand<DeliveryAddress> _deleteDeliveryAddressCommand;

        public DeliveryAddressesViewModel(IMvxMessenger messenger, IBasketService basketService, IAppConfiguration configuration, 
            IUserService userService, ILogger logger, IAnalyticsDispatcher analyticsEngine, ISearchService searchService, 
            IContactlessDeliveryRules contactlessDeliveryRules)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
            _userService = UserService;
            _searchService = searchService;
            _contactlessDeliveryRules = contactlessDeliveryRules;
            // The banner texts are stored on the rules object, and ShowContactlessDeliveryBanner
            // and ContactlessDeliveryBannerMessage read their values back from it.
            _contactlessDeliveryRules.CheckboxBannerMessage = Language.GetText("User_DeliveryAddresses_ContactlessDeliveryBanner_CheckboxMessage");
            _contactlessDeliveryRules.ManualBannerMessage = Language.GetText("User_DeliveryAddresses_ContactlessDeliveryBanner_ManualMessage");
        }

        public override async Task Initialize()
        {
            await SafeOperation(Task.Run(async () =>
            {
                // The whole collection is replaced, so views bound to the old instance are
                // notified through the DeliveryAddresses setter.
                DeliveryAddresses = new ObservableCollection<DeliveryAddress>(await _userService.ListDeliveryAddresses());

                // A failed brand lookup must not fail the screen, so any exception is swallowed
                // and the limit is set to 0.
                try
                {
                    var brand = await _searchService.GetBrand();
                    _contactlessDeliveryRules.DeliveryInstructionsMaxApiLength = brand.DeliveryInstructionsMaxLength;
                }
                catch (Exception)
                {
                    _contactlessDeliveryRules.DeliveryInstructionsMaxApiLength = 0;
                }

                // Uses the parameters stored by Prepare; if Prepare has not run, this receives
                // null.
                InitSubViewModel(_parameters);
            }), null, false, InitResultError, InitResultSuccess);

            await base.Initialize();
        }

        public bool ShowContactlessDeliveryBanner => _contactlessDeliveryRules.ShowBanner;
        public string ContactlessDeliveryBannerMessage => _contactlessDeliveryRules.BannerMessage;
        /// <summary>
        /// This is true only when the list is neither null nor empty. It is computed, so it has to
        /// be raised by hand whenever the list changes, as the delete command does.
        /// </summary>
        public bool HasDeliveryAddresses => !_deliveryAddresses.IsNullOrEmpty();
        public string EditModeText => IsEditing ? Language.GetText("EditMode_IsEditing") : Language.GetText("EditMode_NotEditing");
        public string EditModeAdaText => IsEditing ? Language.GetText("Ada_EditMode_StateChange_DefaultOn") : Language.GetText("Ada_EditMode_StateChange_DefaultOff");

        public bool IsEditing
        {
            get => _isEditing;
            set => SetProperty(ref _isEditing, value);
        }

        public ObservableCollection<DeliveryAddress> DeliveryAddresses
        {
            get => _deliveryAddresses;
            set => SetProperty(ref _deliveryAddresses, value);
        }

        /// <summary>
        /// Created lazily and cached. EditModeText depends on IsEditing, so it is raised explicitly
        /// after the toggle.
        /// </summary>
        public ICommand ToggleEditModeCommand => _toggleEditModeCommand ?? (_toggleEditModeCommand = new MvxCommand(() =>
        {
            CurrentCommand = ToggleEditModeCommand;
            IsEditing = !IsEditing;
            RaisePropertyChanged(() => EditModeText);
            PublishCommandFinishedMessage(NoError);
        }));

        /// <summary>
        /// Unlike the other commands, this is not cached, so each read builds a new command object.
        /// </summary>
        public IMvxAsyncCommand<DeliveryAddress> SelectDeliveryAddressCommand => new MvxAsyncCommand<DeliveryAddress>(
            OnDeliveryAddressSelected);

        private Task OnDeliveryAddressSelected(DeliveryAddress deliveryAddress) => ReturnResult(deliveryAddress);

        /// <summary>
        /// Opens AddNewDeliveryAddressViewModel and waits for its result. A null result only
        /// finishes the command with NoError and keeps this screen open. Any other address is
        /// passed to OnDeliveryAddressSelected and becomes this screen's result.
        /// </summary>
        public ICommand AddNewDeliveryAddressCommand => _addNewDeliveryAddressCommand ?? (_addNewDeliveryAddressCommand = new MvxAsyncCommand(() => ShowSubViewModel<AddNewDeliveryAddressViewModel, DeliveryAddress, AddNewDeliveryAddressViewModel.NavigationParameters>(new AddNewDeliveryAddressViewModel.NavigationParameters(), deliveryAddress =>
        {
            if (deliveryAddress == null)
            {
                CurrentCommand = AddNewDeliveryAddressCommand;
                PublishCommandFinishedMessage(NoError);
                return Task.CompletedTask;
            }

            return OnDeliveryAddressSelected(deliveryAddress);
        })));

        public bool IsDeletingDeliveryAddress
        {
            get
            {
                return _isDeletingDeliveryAddress;
            }
            set
            {
                // The loading indicator, with the deleting text, is toggled before the value is
                // stored.
                ToggleLoadingIndicator(Language.GetText("DeliveryAddressesView_DeletingDeliveryAddress"), value);
                SetProperty(ref _isDeletingDeliveryAddress, value);
            }
        }

        /// <summary>
        /// Records in StateManager that the banner was seen, then raises
        /// ShowContactlessDeliveryBanner so the view re-reads the rules' ShowBanner.
        /// </summary>
        public ICommand RegisterDeliveryBannerDisplayedCommand => _registerDeliveryBannerDisplayedCommand ?? (_registerDeliveryBannerDisplayedCommand = new MvxCommand(() =>
        {
            StateManager.RegisterContactlessDeliveryBannerViewed();
            RaisePropertyChanged(() => ShowContactlessDeliveryBanner);
        }));

        public IMvxAsyncCommand<DeliveryAddress> DeleteDeliveryAddressCommand => _deleteDeliveryAddressCommand ?? (_deleteDeliveryAddressCommand = new MvxAsyncCommand<DeliveryAddress>(async deliveryAddress =>
        {
            CurrentCommand = DeleteDeliveryAddressCommand;
            // The position is captured before any removal because it is needed for the focus index
            // published afterwards.
            var index = DeliveryAddresses.SafeIndexOf(deliveryAddress);

            var choiceParams = new DialogParameters
            {
                Message = Language.GetText("User_DeliveryAddresses_RemoveAddress"),
                NeutralButton = Language.GetText("Button_Cancel"),
                NegativeButton = Language.GetText("Button_Remove")
            };

            // Cancel is the neutral button, so it ends the command with the original index. Any
            // other choice, including Remove, goes on to delete.
            if (await InputService.GetChoiceAsync(choiceParams) == ButtonType.Neutral)
            {
                PublishCommandFinishedMessage(index);
                return;
            }

            // The server delete runs off the UI thread, with IsDeletingDeliveryAddress as the busy
            // flag that drives the loading indicator.
            await SafeOperation(Task.Run(async () =>
            {
                await UserService.DeleteDeliveryAddress(deliveryAddress.Id);
            }), () => IsDeletingDeliveryAddress, false, exception =>
            {
                // On failure the list is left untouched and the original index is published.
                PublishCommandFinishedMessage(index);
                return true;
            }, () =>
            {
                // The item is removed locally only after the server delete succeeded.
                DeliveryAddresses.Remove(deliveryAddress);
                RaisePropertyChanged(() => HasDeliveryAddresses);

                // With nothing left to edit, edit mode is switched off.
                if (!HasDeliveryAddresses)
                    IsEditing = false;

                // Clamps the focus index to the last remaining item. For example, deleting index 2
                // of three leaves a count of 2, so the index becomes 1. Deleting the only item
                // gives 0, then -1.
                if (index >= DeliveryAddresses.Count())
                    index--;

                PublishCommandFinishedMessage(index);
                return OperationResult.NoMessage();
            });
        }));

        /// <summary>
        /// Must be called before Initialize, which reads _parameters.
        /// </summary>
        public void Prepare(NavigationParameters parameter) => _parameters = parameter;
    }
}
