/*
 * Adapter that presents a CustomFees entry for display, exposing its description, note and amount.
 * It also offers a command that shows the note in a single-button dialog and then announces
 * through the messenger that the command has finished. The language binder supplies both the
 * button text and the accessibility text.
 */
using AppCore.Extensions;
using AppCore.Messaging.Messages;
using AppCore.Services;
using MvvmCross.Commands;
using MvvmCross.Localization;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MibeRex.Entities;
using System;
using System.Windows.Input;

namespace AppCore.ViewModels.Adapters
{
    public class BindableCustomFees : MvxNotifyPropertyChanged
    {
        private readonly CustomFees _customFees;
        private ICommand _showInfoCommand;

        public BindableCustomFees(CustomFees fee,
            IMvxLanguageBinder languageBinder,
            IDialogInputService inputService,
            IMvxMessenger messenger)
        {
            _customFees = fee;
            Language = languageBinder;
            InputService = inputService;
            Messenger = messenger;
        }

        public IMvxLanguageBinder Language { get; private set; }
        public IDialogInputService InputService { get; private set; }
        public IMvxMessenger Messenger { get; private set; }

        /// <summary>
        /// Whitespace-only notes count as no note.
        /// </summary>
        public bool HasNote => !string.IsNullOrWhiteSpace(_customFees.Note);

        /// <summary>
        /// The fee description is passed as the format argument, so the spoken label names the
        /// specific fee.
        /// </summary>
        public string AccessibilityDescription => Language.GetText("ADA_CustomFee_Info_Button", Description);

        public ICommand ShowCustomFeeInfoCommand
        {
            get
            {
                // The command is created on first access and cached, so every read returns the
                // same instance; the message published below refers to this property and relies on
                // that identity.
                return _showInfoCommand ?? (_showInfoCommand = new MvxAsyncCommand(async () =>
                {
                    // With no dialog service the command ends without showing anything or
                    // publishing a finished message.
                    if (InputService == null)
                        return;
                    
                    var parameters = new DialogParameters
                    {
                        Title = _customFees.Description,
                        Message = _customFees.Note,
                        PositiveButton = Language.GetText("Button_Ok")
                    };

                    // Awaiting the dialog means the finished message goes out only after the user
                    // dismisses it.
                    await InputService.GetChoiceAsync(parameters);

                    Messenger.Publish(new CommandFinishedMessage(this, ShowCustomFeeInfoCommand, 0));
                }));
            }
        }

        public string Description
        {
            get { return _customFees.Description; }
        }

        public string Note
        {
            get { return _customFees.Note; }
        }

        public decimal Amount
        {
            get { return _customFees.Amount; }
        }
    }
}
