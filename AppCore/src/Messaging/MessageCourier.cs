/*
 * Shows a user message on the main thread and then runs its follow-up work. DeliverMessage queues
 * that work and returns at once. When DisplayMessage is set, it awaits a one-button dialog with
 * localized OK text, then invokes AfterCloseAction with the payload id and awaits AfterCloseTask.
 */
using System;
using AppCore.Data.Entities;
using MvvmCross.Localization;
using MvvmCross.Plugin.Messenger;
using MvvmCross;
using Xamarin.Essentials;
using AppCore.Services;

namespace AppCore.Messaging
{
    public class MessageCourier : IUserMessageCourier
    {
        /// <summary>
        /// Resolved from the IoC container on the first displayed message, not at construction.
        /// </summary>
        readonly Lazy<IDialogInputService> _dialogService = new Lazy<IDialogInputService>(() => Mvx.IoCProvider.Resolve<IDialogInputService>());
        readonly Lazy<IMvxLanguageBinder> _language = new Lazy<IMvxLanguageBinder>(() => Mvx.IoCProvider.Resolve<IMvxLanguageBinder>());

        public void DeliverMessage(UserMessagePayload payload)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                // The null check runs inside the queued work, so a null payload queues a no-op.
                if (payload == null)
                    return;

                if (payload.DisplayMessage)
                {
                    var inputParameters = new DialogParameters
                    {
                        Message = payload.Message,
                        PositiveButton = _language.Value.GetText("DefaultDialogOKText")
                    };
                    await _dialogService.Value.GetChoiceAsync(inputParameters);
                }

                payload?.AfterCloseAction?.Invoke(payload.Id);
                if (payload?.AfterCloseTask != null)
                    await payload.AfterCloseTask();
            });
        }
    }
}
