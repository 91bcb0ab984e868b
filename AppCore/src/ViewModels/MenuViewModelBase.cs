/*
 * Builds a navigation menu from a list that subclasses supply, showing only the items whose
 * IsVisible check passes for the current user and the key-value store. When an item is selected,
 * its runtime type decides where the app navigates. The visible list is rebuilt when the user
 * changes and when a MostRecentOrderChangedMessage arrives. The constructor subscribes to that
 * message, and OnDispose releases the subscription through the stored token. LevelUp destinations
 * first check the configuration and, for a signed-out user, go through an external login. Items of
 * no known type are handed to UnhandledMenuItem subscribers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using AppCore.Configuration;
using AppCore.Data.Repositories;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Messaging.Messages;
using AppCore.Services;
using AppCore.ViewModels.Base;
using AppCore.ViewModels.Checkout;
using AppCore.ViewModels.Generic;
using AppCore.ViewModels.LevelUp;
using AppCore.ViewModels.User;
using AppCore.ViewModels.Vendor;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace AppCore.ViewModels
{
    public abstract class MenuViewModelBase : ViewModelBase
    {
        private readonly IKeyValueStore _keyValueStore;

        protected MenuViewModelBase
        (
            IMvxMessenger messenger,
            IBasketService basketService,
            IAppConfiguration configuration,
            IUserService userService,
            ILogger logger,
            IAnalyticsDispatcher analyticsEngine,
            IKeyValueStore keyValueStore,
            IStateManager stateManager = null
        )
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine, stateManager: stateManager)
        {
            _keyValueStore = keyValueStore;

            // The token has to be kept because OnDispose unsubscribes with it. The message's flag
            // decides whether UpdateMostRecentOrder also runs before the list is refiltered.
            _recentOrderToken = Messenger.Subscribe<MostRecentOrderChangedMessage>(
                msg => UpdateVisibleMenuItems(msg.UpdateMostRecentOrders));
        }

        /// <summary>
        /// This sequence is enumerated again on every visibility rebuild and on the first read of
        /// MenuItems. A lazily computed sequence is therefore evaluated again each time.
        /// </summary>
        protected abstract IEnumerable<IMenuItem> AllMenuItems { get; }
        private MvxSubscriptionToken _recentOrderToken;

        protected void UpdateVisibleMenuItems(bool updateMostRecentOrders = false)
        {
            // UpdateMostRecentOrder is started on the thread pool and not awaited. The list below
            // is rebuilt immediately, without waiting for it.
            if (updateMostRecentOrders)
                Task.Run(() => UpdateMostRecentOrder());

            // Assigning through the private setter raises a change notification for MenuItems.
            // Bound views therefore receive a whole new collection rather than in-place edits.
            MenuItems = new ObservableCollection<IMenuItem>(AllMenuItems.Where(item => item.IsVisible(CurrentUser, _keyValueStore)));
        }
        
        private ObservableCollection<IMenuItem> _menuItems = null;
        public ObservableCollection<IMenuItem> MenuItems
        {
            get
            {
                // The first read builds the filtered collection lazily and raises no notification.
                // Later reads return this cached instance until UpdateVisibleMenuItems replaces
                // it.
                return _menuItems ?? (_menuItems = new ObservableCollection<IMenuItem>(
                           AllMenuItems.Where(item => item.IsVisible(CurrentUser, _keyValueStore))));
            }
            private set
            {
                _menuItems = value;
                RaisePropertyChanged(() => MenuItems);
            }
        }

        protected override void OnUserChanged()
        {
            base.OnUserChanged();
            // Visibility depends on CurrentUser, so a login or logout refilters the menu. The most
            // recent order is not refreshed on this path.
            UpdateVisibleMenuItems();
        }

        /// <summary>
        /// A new command object is created on every read of this property.
        /// </summary>
        public IMvxAsyncCommand<IMenuItem> MenuItemSelectedCommand => new MvxAsyncCommand<IMenuItem>(MenuItemSelected);
        public event EventHandler<IMenuItem> UnhandledMenuItem;

        /// <summary>
        /// Cases are tested from top to bottom, so an item matching more than one listed type is
        /// handled only by the first of them.
        /// </summary>
        private async Task MenuItemSelected(IMenuItem menuItem)
        {
            switch (menuItem)
            {
                case StandardMenuItem standardMenuItem:
                    // The feedback target is opened through ShowFeedback with a source tag instead
                    // of plain navigation by type.
                    if (standardMenuItem.ViewModelType == typeof(AppCore.ViewModels.Feedback.FeedbackTargetViewModel))
                        await ShowFeedback("StartedFromMenu");
                    else
                        await NavigationService.Navigate(standardMenuItem.ViewModelType);
                    break;

                case WebViewMenuItem webViewMenuItem:
                    await NavigationService.Navigate<WebViewModel, WebViewModel.NavigationParameters>(new WebViewModel.NavigationParameters(webViewMenuItem.Url, webViewMenuItem.Text, false));
                    break;

                case SubMenuItem subMenuItem:
                    // The item's Id is passed on so that SubMenuViewModel can find this nested
                    // menu again in configuration.
                    await NavigationService.Navigate<SubMenuViewModel, SubMenuViewModel.NavigationParameters>(new SubMenuViewModel.NavigationParameters(subMenuItem.Text, subMenuItem.Id));
                    break;

                case LocationsMenuItem locationMenuItem:
                    await NavigationService.Navigate<FindLocationsViewModel, FindLocationsViewModel.NavigationParameters>(
                        FindLocationsViewModel.NavigationParameters.CreateMenuNavigation(locationMenuItem.OrderMode, firedFromLocationsMenu: true));
                    break;

                case StartOrderMenuItem startOrderMenuItem:
                    await NavigationService.Navigate<OrderSetupViewModel, OrderSetupViewModel.NavigationParameters>(
                        OrderSetupViewModel.NavigationParameters.CreateOrderSetup(startOrderMenuItem.OrderMode, vendorId: 0));
                    break;

                case OffersMenuItem offersMenuItem:
                    var navParams = FindLocationsViewModel.NavigationParameters.CreateOffersNavigation();

                    // A signed-out user is shown the login view first. Offers open only if login
                    // reports success and a user is then set, so a failed or cancelled login
                    // leaves the menu in place.
                    if (CurrentUser == null)
                    {
                        LogEvent("LoginView", "LoadedFromOffers");

                        await ShowLoginSubViewModel(async successful =>
                            {
                                if (successful && CurrentUser != null)
                                    await NavigationService.Navigate<FindLocationsViewModel, FindLocationsViewModel.NavigationParameters>(navParams);
                            },
                            Language.GetText("Offers_LoginTitle"));
                    }
                    else
                    {
                        await NavigationService.Navigate<FindLocationsViewModel, FindLocationsViewModel.NavigationParameters>(navParams);
                    }
                    break;

                case ViewMostRecentGuestOrderMenuItem _:
                    // The order is read from the key-value store at the moment of selection, and
                    // its Id picks the details page.
                    var order = _keyValueStore.GetMostRecentOrder();
                    await NavigationService.Navigate<OrderDetailsViewModel, OrderDetailsViewModel.NavigationParameters>(new OrderDetailsViewModel.NavigationParameters(order.Id));
                    break;

                case LevelUpPayMenuItem _:
                    // we don't need a result from the code page, we are just loading it for display purposes
                    await this.ShowLevelUpViewModelAsync<PaymentCodeViewModel>(() => null);
                    break;

                case LevelUpRewardsMenuItem _:
                    // The lambda delays building the rewards URL until the LevelUp checks have
                    // passed, so the URL is built only when navigation actually happens.
                    await this.ShowLevelUpViewModelAsync<WebViewModel>(() =>
                        new WebViewModel.NavigationParameters(this.GetLevelUpRewardsUrl(), menuItem.Text, true));
                    break;

                case ViewModelCommandMenuItem commandMenuItem:
                    // A command whose CanExecute returns false is skipped without any feedback.
                    if (commandMenuItem.Command.CanExecute())
                        commandMenuItem.Command.Execute(commandMenuItem.Context);
                    break;

                case ViewModelAsyncCommandMenuItem commandAsyncMenuItem:
                    if (commandAsyncMenuItem.Command.CanExecute(commandAsyncMenuItem.Context))
                        await commandAsyncMenuItem.Command.ExecuteAsync(commandAsyncMenuItem.Context);
                    break;

                default:
                    // Items of any other type go to UnhandledMenuItem handlers. With no
                    // subscriber, the selection does nothing.
                    UnhandledMenuItem?.Invoke(this, menuItem);
                    break;
            }
        }

        /// <summary>
        /// This version does not await navigation, so it returns before the target view is shown.
        /// It returns silently when LevelUp is disabled or the signed-in user fails IsLevelUpUser.
        /// </summary>
        protected void ShowLevelUpViewModel<TViewModel>(Func<object> getNavigationParameters)
            where TViewModel : ViewModelBase, IMvxViewModel<object>
        {
            if (!Configuration.IsLevelUpEnabled())
                return;

            if (CurrentUser != null)
            {
                if (!this.IsLevelUpUser())
                    return;

                NavigationService.Navigate<TViewModel, object>(getNavigationParameters());
            }
            else
            {
                // A signed-out user is sent to external login with the "levelup" provider. After a
                // successful login, IsLevelUpUser is checked again before navigating.
                ShowSubViewModel<ExternalLoginViewModel, bool, ExternalLoginViewModel.NavigationParameters>(
                    new ExternalLoginViewModel.NavigationParameters("levelup", Language),
                    successful =>
                    {
                        if (successful && this.IsLevelUpUser())
                            NavigationService.Navigate<TViewModel, object>(getNavigationParameters());
                    });
            }
        }

        /// <summary>
        /// Same checks as ShowLevelUpViewModel, but the login sub-view and the navigation are both
        /// awaited. The returned task completes only after those steps.
        /// </summary>
        protected async Task ShowLevelUpViewModelAsync<TViewModel>(Func<object> getNavigationParameters)
            where TViewModel : ViewModelBase, IMvxViewModel<object>
        {
            if (!Configuration.IsLevelUpEnabled())
                return;

            if (CurrentUser != null)
            {
                if (!this.IsLevelUpUser())
                    return;

                await NavigationService.Navigate<TViewModel, object>(getNavigationParameters());
            }
            else
            {
                await ShowSubViewModel<ExternalLoginViewModel, bool, ExternalLoginViewModel.NavigationParameters>(
                    new ExternalLoginViewModel.NavigationParameters("levelup", Language),
                    async successful =>
                    {
                        if (successful && this.IsLevelUpUser())
                            await NavigationService.Navigate<TViewModel, object>(getNavigationParameters());
                    });
            }
        }

        /// <summary>
        /// The token is set to null after unsubscribing, so a second dispose skips the unsubscribe.
        /// </summary>
        protected override void OnDispose()
        {
            if (_recentOrderToken != null)
            {
                Messenger?.Unsubscribe<MostRecentOrderChangedMessage>(_recentOrderToken);
                _recentOrderToken = null;
            }

            base.OnDispose();
        }

        /// <summary>
        /// By default this completes immediately without doing anything. It runs on the thread pool
        /// when triggered from UpdateVisibleMenuItems, so an override runs off the calling thread.
        /// </summary>
        protected virtual async Task UpdateMostRecentOrder()
        {
            await Task.FromResult(0);
        }
    }
}
