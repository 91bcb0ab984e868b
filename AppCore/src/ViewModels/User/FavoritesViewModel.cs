/*
 * Loads the signed-in user's favorites into an observable list and lets the view turn one into a
 * basket or delete it. Initialize fetches the list through UserService. The order and delete
 * commands each record the favorite's position and pass a flag property to SafeOperation; each
 * flag's setter shows or hides the loading indicator. The position is published when the command
 * finishes or fails. Deleting asks for confirmation first, then removes the item locally and
 * adjusts the published index.
 */
using System;
using System.Linq;
using AppCore.Services;
using MvvmCross.Plugin.Messenger;
using AppCore.Configuration;
using System.Windows.Input;
using MvvmCross.Commands;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using MvvmCross.ViewModels;
using MibeRex.Entities;
using AppCore.ViewModels.Base;
using AppCore.ViewModels.Checkout;
using AppCore.Extensions;
using AppCore.Logging;
using System.Linq.Expressions;
using AppCore.ViewModels.Annotations;

namespace AppCore.ViewModels.User
{
    [UserRequired]
    public class FavoritesViewModel : ViewModelBase
    {
        #region Fields
        
        ObservableCollection<Fave> _faves;
        bool _isOrderFavorite;
        bool _isDeletingFavorite;
        bool _isEditing = false;
        ICommand _toggleEditModeCommand;
        IMvxAsyncCommand<Fave> _orderFavoriteCommand;
        IMvxAsyncCommand<Fave> _deleteFavoriteCommand;

        #endregion

        public FavoritesViewModel(IMvxMessenger messenger,
                                  IBasketService basketService,
                                  IAppConfiguration configuration,
                                  IUserService userService,
                                  ILogger logger,
                                  IAnalyticsDispatcher analyticsEngine,
                                  IStateManager stateManager)
                                  : base(messenger, basketService, configuration, userService, logger, analyticsEngine, null, null, stateManager)
        {
        }

        public override async Task Initialize()
        {
            // Task.Run starts the fetch at once. The lambda assigns Faves, which raises its change
            // notification, and also returns the new collection as the task result. Error and
            // success handling use the base class callbacks.
            await SafeOperation(Task.Run(async () =>
            {
                var faves = await UserService.ListFavorites();
                return Faves = new ObservableCollection<Fave>(faves);
            }), null, false, InitResultError, InitResultSuccess, null, false);

            // The base initialization runs only after the favorites operation has been awaited.
            await base.Initialize();
        }

        #region Properties
        
        public ObservableCollection<Fave> Faves
        {
            get => _faves;
            set => SetProperty(ref _faves, value);
        }

        /// <summary>
        /// This is false both while Faves is still null before loading and when the list is empty.
        /// </summary>
        public bool HasFavorites => !Faves.IsNullOrEmpty();

        public string EditModeText => IsEditing ? Language.GetText("EditMode_IsEditing") : Language.GetText("EditMode_NotEditing");

        public string EditModeAdaText => IsEditing ? Language.GetText("Ada_EditMode_StateChange_DefaultOn") : Language.GetText("Ada_EditMode_StateChange_DefaultOff");

        public bool IsEditing
        {
            get => _isEditing;
            set => SetProperty(ref _isEditing, value);
        }

        public bool IsOrderingFavorite
        {
            get
            {
                return _isOrderFavorite;
            }
            set
            {
                // The indicator is toggled before the stored value changes, so setting the flag
                // true shows the create-order loading text and setting it false hides it.
                ToggleLoadingIndicator(Language.GetText("Favorites_CreateOrder_Loading"), value);
                SetProperty(ref _isOrderFavorite, value);
            }
        }

        public bool IsDeletingFavorite
        {
            get
            {
                return _isDeletingFavorite;
            }
            set
            {
                ToggleLoadingIndicator(Language.GetText("Favorites_DeleteOrder_Loading"), value);
                SetProperty(ref _isDeletingFavorite, value);
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// The command is built once, on first read, and cached in the field.
        /// </summary>
        public ICommand ToggleEditModeCommand => _toggleEditModeCommand ??
                               (_toggleEditModeCommand = new MvxCommand(() =>
                               {
                                   CurrentCommand = ToggleEditModeCommand;
                                   IsEditing = !IsEditing;
                                   // EditModeText is computed from IsEditing, so its change has to
                                   // be raised by hand after the flip.
                                   RaisePropertyChanged(() => EditModeText);
                                   PublishCommandFinishedMessage(NoError);
                               }));

        public IMvxAsyncCommand<Fave> OrderFavoriteCommand => _orderFavoriteCommand ??
                            (_orderFavoriteCommand = new MvxAsyncCommand<Fave>(async (fave) =>
                            {
                                CurrentCommand = OrderFavoriteCommand;
                                // The position is captured before any await, so the finished
                                // message refers to where the favorite stood when the command
                                // began.
                                var index = Faves.SafeIndexOf(fave);

                                await SafeOperation(
                                    async () =>
                                    {
                                        await BasketService.CreateBasketFromFave(fave.Id);
                                    }, () => IsOrderingFavorite,
                                    false,
                                    (ex) =>
                                    {
                                        // On failure the original position is published and false
                                        // is returned, and the list is left untouched.
                                        PublishCommandFinishedMessage(index);
                                        return false;
                                    }, null, OnOrderFavoriteSuccess);
                            }));

        async Task<OperationResult> OnOrderFavoriteSuccess()
        {
            LogEvent("CreateBasket", "FromFavorite");
            // The handoff details are cleared before the view opens the basket created from the
            // favorite.
            StateManager.CurrentHandoffSelection.ResetDetails();
            await NavigationService.Navigate<BasketViewModel>();
            return OperationResult.NoMessage();
        }

        public IMvxAsyncCommand<Fave> DeleteFavoriteCommand => _deleteFavoriteCommand ??
                                (_deleteFavoriteCommand = new MvxAsyncCommand<Fave>(async (fave) =>
                                {
                                    CurrentCommand = DeleteFavoriteCommand;
                                    var index = Faves.SafeIndexOf(fave);

                                    var choiceParams = new DialogParameters
                                    {
                                        Message = Language.GetText("Favorites_RemoveFavoritePrompt", fave.Name),
                                        NeutralButton = Language.GetText("Button_Cancel"),
                                        NegativeButton = Language.GetText("Button_Remove")
                                    };

                                    var result = await InputService.GetChoiceAsync(choiceParams);

                                    // Only Cancel stops the deletion; any other dialog result,
                                    // including Remove, goes on to delete.
                                    if (result == ButtonType.Neutral)
                                    {
                                        PublishCommandFinishedMessage(index);
                                        return;
                                    }

                                    await SafeOperation(Task.Run(async () =>
                                    {
                                        await UserService.DeleteFavorite(fave.Id);
                                    }), () => IsDeletingFavorite, false, (ex) =>
                                    {
                                        PublishCommandFinishedMessage(index);
                                        return false;
                                    }, () =>
                                    {
                                        // Faves is changed in place rather than replaced, so the
                                        // change for Faves and for the derived HasFavorites is
                                        // raised explicitly; edit mode is switched off once
                                        // nothing is left to edit.
                                        Faves.Remove(fave);
                                        RaisePropertyChanged(() => Faves);
                                        RaisePropertyChanged(() => HasFavorites);
                                        if (!HasFavorites) IsEditing = false;
                                        // This keeps the published index inside the shorter list.
                                        // With three favorites, deleting index 2 leaves a count of
                                        // 2, so the index becomes 1. Deleting the only favorite
                                        // gives index 0 and count 0, so the index becomes -1.
                                        if (index >= Faves.Count()) index--;

                                        PublishCommandFinishedMessage(index);
                                        return OperationResult.NoMessage();
                                    }, null);
                                }));
        #endregion
    }
}
