/*
 * A messenger message carrying a basket validation warning text and an action to run after it
 * closes. The action can be replaced later.
 */
using MvvmCross.Plugin.Messenger;
using System;

namespace AppCore.Messaging.Messages
{
    public class BasketValidationWarningMessage : MvxMessage
    {
        public string Message { get; private set; }
        public Action AfterCloseAction { get; set; }

        public BasketValidationWarningMessage(object sender, string message, Action closeAction) : base(sender)
        {
            Message = message;
            AfterCloseAction = closeAction;
        }
    }
}
