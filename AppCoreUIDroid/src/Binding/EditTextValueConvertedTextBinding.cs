using Android.Widget;

using JetBrains.Annotations;

using MvvmCross.Platforms.Android.Binding.Target;

namespace AppCoreUI.Droid.Binding
{
	public class EditTextValueConvertedTextBinding : MvxTextViewTextTargetBinding
	{
		private EditText View => (EditText)Target;

		public EditTextValueConvertedTextBinding(EditText editText) : base(editText)
		{
		}

		/// <summary>
		/// After the base sets the text, the cursor moves to the end.
		/// </summary>
		protected override void SetValueImpl([NotNull] object target, [CanBeNull] object toSet)
		{
			base.SetValueImpl(target, toSet);
			View.SetSelection(View.Text.Length); // so that the cursor always stays at the end of text edit
		}
	}
}
