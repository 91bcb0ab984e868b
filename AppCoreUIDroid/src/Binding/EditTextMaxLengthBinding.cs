/*
 * Applies a bound maximum length, given as a string, to an EditText by installing a length input
 * filter.
 */
using Android.Text;
using Android.Widget;

using JetBrains.Annotations;

using MvvmCross.Binding;
using MvvmCross.Platforms.Android.Binding.Target;

namespace AppCoreUI.Droid.Binding
{
	public class EditTextMaxLengthBinding : MvxTextViewTextTargetBinding
	{
		public EditTextMaxLengthBinding(EditText editText) : base(editText)
		{
		}

        private EditText View => (EditText)Target;

		public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

		protected override void SetValueImpl([NotNull] object target, [CanBeNull] object toSet)
		{
			// Only a string that parses as an int takes effect, so a boxed int is ignored. The new
			// array replaces every existing filter.
			if (int.TryParse(toSet as string, out int maxLength))
				View.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(maxLength) });
		}
	}
}
