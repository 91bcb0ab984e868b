/*
 * Binds a bool to an EditText. When the value is true, an editor action from the soft keyboard's
 * action key hides the keyboard. The constructor subscribes to EditorAction, SetValueImpl only
 * sets the flag the handler reads, and Dispose unsubscribes.
 */
using System;

using Android.Content;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

using JetBrains.Annotations;

using MvvmCross.Binding;
using MvvmCross.Platforms.Android.Binding.Target;

namespace AppCoreUI.Droid.Binding
{
	public class EditTextDismissOnEditorActionBinding : MvxAndroidTargetBinding
	{	
		private bool _dismissOnAction;

		private EditText View => (EditText)Target;

		public EditTextDismissOnEditorActionBinding(EditText editText) : base(editText)
		{
			editText.EditorAction += OnEditorAction;
		}

		private void OnEditorAction(object sender, TextView.EditorActionEventArgs editorActionEventArgs)
		{
			// Hardware keys raise the action on both key down and key up, so only the up event
			// passes. An IME action that has no key event also passes, so the keyboard is hidden
			// once per press.
			if (!(editorActionEventArgs.Event == null || editorActionEventArgs.Event.Action == KeyEventActions.Up))
			   return;

			if (!_dismissOnAction)
				return;

            var imm = (InputMethodManager) View.Context.GetSystemService(Context.InputMethodService);
			imm.HideSoftInputFromWindow(View.WindowToken, 0);
		}

		public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

		public override Type TargetType => typeof(bool);

		protected override void Dispose(bool isDisposing)
		{
			if (isDisposing && View != null)
				View.EditorAction -= OnEditorAction;

			base.Dispose(isDisposing);
		}

		protected override void SetValueImpl([NotNull] object target, [CanBeNull] object value)
		{
			// The bound value must be a bool. Storing it has no effect on screen until the next
			// editor action.
			_dismissOnAction = (bool)value;
		}
	}
}
