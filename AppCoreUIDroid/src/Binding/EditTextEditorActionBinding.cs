/*
 * Binds an ICommand to an EditText's editor action. On key up, or on an action with no key event,
 * it runs the command with a null parameter and then hides the soft keyboard. The handler is
 * subscribed in the constructor and removed in Dispose, and SetValueImpl only stores the command.
 */
using System;
using System.Windows.Input;

using Android.Content;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

using JetBrains.Annotations;

using MvvmCross.Binding;
using MvvmCross.Platforms.Android.Binding.Target;

namespace AppCoreUI.Droid.Binding
{
	public class EditTextEditorActionBinding : MvxAndroidTargetBinding
	{
		private ICommand _command;

		private EditText View => (EditText)Target;

		public EditTextEditorActionBinding(EditText editText) : base(editText)
		{
			editText.EditorAction += OnEditorAction;
		}

		private void OnEditorAction(object sender, TextView.EditorActionEventArgs editorActionEventArgs)
		{
			if (!(editorActionEventArgs.Event == null || editorActionEventArgs.Event.Action == KeyEventActions.Up))
			   return;

			if (_command == null)
				return;

			// The hide step comes after this check, so a command that can't execute also leaves
			// the keyboard open.
			if (!_command.CanExecute(null))
				return;

			_command.Execute(null);
            var imm = (InputMethodManager) View.Context.GetSystemService(Context.InputMethodService);
			imm.HideSoftInputFromWindow(View.WindowToken, 0);
		}

		public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

		public override Type TargetType => typeof(ICommand);

		protected override void Dispose(bool isDisposing)
		{
			if (isDisposing && View != null)
				View.EditorAction -= OnEditorAction;

			base.Dispose(isDisposing);
		}

		protected override void SetValueImpl([NotNull] object target, [CanBeNull] object value)
		{
			// The "as" cast turns a value that is not a command into null, which makes the handler
			// return early.
			_command = value as ICommand;
		}
	}
}
