/*
 * Edits a product line that is already in the current basket. Navigation supplies the basket
 * line's Id, and Initialize copies that line's quantity, special instructions, recipient and
 * choices into the product editing state of the base class. Both continue commands send the edited
 * values through BasketService.UpdateBasketProduct and then return to the basket view. The remove
 * command asks for confirmation, removes the line and closes this view. Prepare must run before
 * Initialize, because Initialize reads the stored parameters.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using AppCore.ViewModels.Annotations;
using AppCore.ViewModels.Checkout;
using AppCore.Configuration;
using AppCore.Data.Exceptions;
using AppCore.Logging;
using AppCore.Services;
using MibeRex.Entities;

namespace AppCore.ViewModels.Vendor
{
    [BasketRequired]
    public class EditBasketProductViewModel
        : ProductViewModelBase, IMvxViewModel<EditBasketProductViewModel.NavigationParameters>
    {
        #region Constructors

        public EditBasketProductViewModel(
            IMvxMessenger messenger,
            IBasketService basketService,
            IAppConfiguration configuration,
            IUserService userService,
            IOptionGroupManager optionGroupManager,
            ISearchService searchService,
            ILogger logger,
            IAnalyticsDispatcher analyticsEngine)
            : base(
                messenger,
                basketService,
                configuration,
                userService,
                optionGroupManager,
                searchService,
                logger,
                analyticsEngine)
        {
        }

        #endregion



        #region Motives


    
        /// <summary>
        /// Carries the Id of the basket line being edited. It is matched against basket product
        /// Ids, not against the catalog product Id that Initialize reads from that line.
        /// </summary>
        public class NavigationParameters
        {
            public NavigationParameters()
            {
            }

            public NavigationParameters(long id)
            {
                Id = id;
            }

            public long Id { get; set; }
        }

        #endregion

        #region Fields

        ICommand _continueCommand;
        ICommand _autoContinueCommand;
        ICommand _removeProductCommand;
        bool _isUpdatingBasket;
        NavigationParameters _parameters;

        #endregion

        #region Properties

        /// <summary>
        /// Every assignment first calls ToggleLoadingIndicator with the new value, even when the
        /// value is unchanged. Both continue commands can execute only while this is false.
        /// </summary>
        public bool IsUpdatingBasket
        {
            get => _isUpdatingBasket;
            set
            {
                ToggleLoadingIndicator(Language.GetText("BasketCustomFields_Loading"), value);
                SetProperty(ref _isUpdatingBasket, value);
            }
        }

        #endregion


        #region IMvxViewModel

        /// <summary>
        /// Only stores the parameters; Initialize reads them later.
        /// </summary>
        public void Prepare(NavigationParameters parameter) => _parameters = parameter;

        public override async Task Initialize()
        {
            // Set before the safe operation, so BasketProductId holds the line Id for updating and
            // removal even when loading the line fails.
            BasketProductId = _parameters.Id;
            await SafeOperation(async () =>
            {
                // Single throws when the basket has no line with this Id, or more than one, so a
                // stale Id fails inside the safe operation instead of yielding null.
                var basketProduct = CurrentBasket.Products.Single(product => product.Id == _parameters.Id);

                Quantity = basketProduct.Quantity;
                SpecialInstructions = basketProduct.SpecialInstructions;
                RecipientName = basketProduct.Recipient;

                // Loads the catalog product for the basket's vendor and restores the saved
                // choices. If Product is still null afterwards, it is treated as unavailable and a
                // user-facing message is raised.
                await Initialize(basketProduct.ProductId, CurrentBasket.VendorId, basketProduct.Choices);

                if (Product == null)
                {
                    throw new UserFacingException(Language.GetText("EditBasketProduct_ProductNotAvailableMessage"));
                }
            }, null, false, InitResultError, InitResultSuccess);
            // base.Initialize runs only after the awaited safe operation completes.
            await base.Initialize();
        }

        #endregion

        #region Commands

        /// <summary>
        /// Created once and cached. Validation goes through ValidateForContinueCommand, and
        /// execution is blocked while IsUpdatingBasket is true.
        /// </summary>
        public override ICommand ContinueCommand => _continueCommand ?? (_continueCommand =
            AsyncValidatedCommand(async (obj, token) =>
            {
                await UpdateBasket();
            }, ValidateForContinueCommand, obj => !IsUpdatingBasket));

        public override ICommand AutoContinueCommand => _autoContinueCommand ?? (_autoContinueCommand =
            AsyncValidatedCommand(async (obj, token) =>
            {
                // Checks its own CanExecute again when it runs and does nothing if that returns
                // false, so an automatic trigger cannot start a second update.
                if (_autoContinueCommand.CanExecute(null))
                    await UpdateBasket();
            }, ValidateForContinueCommand, obj => !IsUpdatingBasket));

        async Task UpdateBasket()
        {
            // Runs after a successful update. While holding BasketService.WarningSemaphore it
            // clears the cached option selection items, goes back to or shows the basket view, and
            // then releases the semaphore.
            Func<Task<OperationResult>> successCallback = async () =>
            {
                await BasketService.WarningSemaphore.WaitAsync();
                StateManager.OptionSelectionItemsCache = null;
                await ShowViewModelBackOrInPlace<BasketViewModel, BasketViewModel.NavigationParameters>();
                BasketService.WarningSemaphore.Release();
                return OperationResult.NoMessage();
            };

            // UpdateBasketProduct is invoked when its argument is evaluated, so the request is
            // already running by the time SafeOperation receives the task.
            var selectedOptions = GetBasketReadySelectedOptions();
            await SafeOperation(BasketService.UpdateBasketProduct(BasketProductId, Product.Id, Quantity,
                                selectedOptions.Options, SpecialInstructions,
                                selectedOptions.CustomFieldValues, RecipientName),
                                () => IsUpdatingBasket, false, null, null, successCallback);
        }


        public ICommand RemoveProductCommand
            => _removeProductCommand ?? (_removeProductCommand = new MvxAsyncCommand(async () =>
                {
                    // Records this command as current before showing the dialog, as
                    // ValidateForContinueCommand does for ContinueCommand.
                    CurrentCommand = RemoveProductCommand;
                    // Remove is the negative button and Cancel the positive one, so
                    // ButtonType.Negative below means the user confirmed removal.
                    var choiceParams = new DialogParameters()
                    {
                        Message = Language.GetText("EditBasketProduct_RemoveItem"),
                        NegativeButton = Language.GetText("Button_Remove"),
                        PositiveButton = Language.GetText("Button_Cancel")
                    };
                    var choice = await InputService.GetChoiceAsync(choiceParams);
                    if (choice == ButtonType.Negative)
                    {
                        await SafeOperation(Task.Run(async() =>
                        {
                            await BasketService.RemoveBasketProduct(BasketProductId);
                        }), () => IsUpdatingBasket, false, null, null, OnRemoveProductSuccess, false);
                    }
                    else
                    {
                        // Any other choice, including Cancel, ends the command with the
                        // Confirmation reason and leaves the line in the basket.
                        PublishCommandFinishedMessage(CommandValidationResult.InvalidReason.Confirmation);
                    }

                }));

        /// <summary>
        /// Closes this view while holding BasketService.WarningSemaphore, once the line has been
        /// removed.
        /// </summary>
        private async Task<OperationResult> OnRemoveProductSuccess()
        {
            await BasketService.WarningSemaphore.WaitAsync();
            await NavigationService.Close(this);
            BasketService.WarningSemaphore.Release();
            return OperationResult.NoMessage();
        }

        CommandValidationResult ValidateForContinueCommand()
        {
            // ContinueCommand and AutoContinueCommand both use this validator, so CurrentCommand
            // becomes ContinueCommand in either case.
            CurrentCommand = ContinueCommand;
            var validationResult = ValidateSelections();
            if (validationResult.IsValid)
                return validationResult;
            // An invalid result is wrapped so that a command-finished message with the Input
            // reason is published.
            return CommandValidationResult.Failure(validationResult,
                                                   reason => PublishCommandFinishedMessage(CommandValidationResult.InvalidReason.Input));
        }

        #endregion
    }
}
