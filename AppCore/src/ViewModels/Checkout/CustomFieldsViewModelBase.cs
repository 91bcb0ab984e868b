/*
 * Base for checkout screens that show editable custom fields. It holds the bound field list and
 * validates every field when the continue command runs. After validation it hands control to the
 * subclass's Continue inside a guarded operation. Subclasses supply the loading message and the
 * Continue step. While IsValidatingOrder is true, the indicator shows that message and the command
 * cannot run again.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Data.Entities;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Adapters;
using AppCore.ViewModels.Base;
using MvvmCross.Plugin.Messenger;

namespace AppCore.ViewModels.Checkout
{
    public abstract class CustomFieldsViewModelBase : ViewModelBase
    {
        /// <summary>
        /// Text shown on the loading indicator while IsValidatingOrder is true.
        /// </summary>
        protected abstract string ValidatingOrderMessage { get; }

        private IList<BindableCustomField> _customFields;
        //Detail fields
        public IList<BindableCustomField> CustomFields
        {
            get => _customFields;
            set => SetProperty(ref _customFields, value);
        }

        protected ISearchService SearchService { get; private set; }

        public CustomFieldsViewModelBase(IMvxMessenger messenger, IBasketService basketService, IAppConfiguration configuration, IUserService userService, ILogger logger, IAnalyticsDispatcher analyticsEngine, ISearchService searchService)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
            SearchService = searchService;
        }

        private bool _isValidatingOrder;

        public bool IsValidatingOrder
        {
            get => _isValidatingOrder;
            set
            {
                ToggleLoadingIndicator(ValidatingOrderMessage, value);

                SetProperty(ref _isValidatingOrder, value);
            }
        }

        private ICommand _continueCommand;
        public ICommand ContinueCommand => _continueCommand ?? (_continueCommand = AsyncValidatedCommand(async (obj, token) =>
        {
            // Continue is started here and passed as a task, so each subclass performs its own
            // order step there under the busy flag.
            await SafeOperation(Continue(), () => IsValidatingOrder);
        }, ValidateFields, _ => !IsValidatingOrder));

        protected CommandValidationResult ValidateFields()
        {
            CurrentCommand = ContinueCommand;

            // Validate returns a pair: the overall result, and a second value that is passed along
            // with the failure message when validation fails.
            var validationResult = CustomFields.Validate(Language);

            // ReSharper disable once ConvertIfStatementToReturnStatement
            if (!validationResult.Item1.IsValid) return CommandValidationFailure(validationResult.Item1.ErrorPayload.Message, validationResult.Item2);
            
            // A valid result is returned unchanged.
            return validationResult.Item1;
        }

        protected abstract Task Continue();
    }
}
