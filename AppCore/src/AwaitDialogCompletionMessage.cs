/*
 * Messenger message that carries only its sender and no payload.
 */
using MvvmCross.Plugin.Messenger;

namespace AppCore
{
	public class AwaitDialogCompletionMessage : MvxMessage
	{
		public AwaitDialogCompletionMessage(object sender) : base(sender)
		{
		}
	}
}
