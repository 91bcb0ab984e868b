using System;
using Android.App;
using Android.Content;
using Android.OS;
using AlertDialog = Android.Support.V7.App.AlertDialog;
using DialogFragment = Android.Support.V4.App.DialogFragment;

namespace AppCoreUI.Droid.Dialogs
{
    /// <summary>
    /// A message with a confirm button and an optional cancel button. The answer goes to the
    /// target fragment's OnActivityResult under its request code: Result.Ok for confirm,
    /// Result.Canceled for cancel or back; the intent carries the user data given at creation
    /// under ResultUserData. DialogDismissed is raised whenever the dialog closes.
    /// </summary>
    public class ConfirmDialogFragment : DialogFragment
    {
        public const string ResultUserData = "ConfirmDialogFragment.UserData";

        private const string TitleKey = "ConfirmDialogFragment.Title";
        private const string MessageKey = "ConfirmDialogFragment.Message";
        private const string PositiveTextKey = "ConfirmDialogFragment.PositiveText";
        private const string NegativeTextKey = "ConfirmDialogFragment.NegativeText";

        public event EventHandler DialogDismissed;

        /// <summary>
        /// A dialog without a title (unless one is given); userData comes back with the result.
        /// </summary>
        public static ConfirmDialogFragment GetInstance(string message, string positiveText, string negativeText = null, string title = null, Java.IO.ISerializable userData = null)
        {
            var arguments = new Bundle();
            arguments.PutString(TitleKey, title);
            arguments.PutString(MessageKey, message);
            arguments.PutString(PositiveTextKey, positiveText);
            arguments.PutString(NegativeTextKey, negativeText);
            arguments.PutSerializable(ResultUserData, userData);
            return new ConfirmDialogFragment { Arguments = arguments };
        }

        public static ConfirmDialogFragment GetInstanceWithTitle(string title, string message, string positiveText, string negativeText = null)
        {
            return GetInstance(message, positiveText, negativeText, title);
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var builder = new AlertDialog.Builder(Activity)
                .SetMessage(Arguments.GetString(MessageKey))
                .SetPositiveButton(Arguments.GetString(PositiveTextKey), (sender, e) => SendResult(Result.Ok));

            var title = Arguments.GetString(TitleKey);
            if (title != null)
            {
                builder.SetTitle(title);
            }

            var negativeText = Arguments.GetString(NegativeTextKey);
            if (negativeText != null)
            {
                builder.SetNegativeButton(negativeText, (sender, e) => SendResult(Result.Canceled));
            }

            return builder.Create();
        }

        public override void OnCancel(IDialogInterface dialog)
        {
            base.OnCancel(dialog);
            SendResult(Result.Canceled);
        }

        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);
            DialogDismissed?.Invoke(this, EventArgs.Empty);
        }

        private void SendResult(Result result)
        {
            var data = new Intent();
            var userData = Arguments.GetSerializable(ResultUserData);
            if (userData != null)
            {
                data.PutExtra(ResultUserData, userData);
            }

            TargetFragment?.OnActivityResult(TargetRequestCode, (int)result, data);
        }
    }
}
