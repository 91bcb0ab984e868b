/*
 * Builds an option group header subtitle such as "Required • instruction". It says whether the
 * group is required and, when the item asks for instructions, how many options to pick.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
using MvvmCross.Localization;
using AppCore.ViewModels.Adapters;

namespace AppCore.Converters
{
	public class OptionGroupHeaderSubtitleTextValueConverter : MvxValueConverter<IHeaderItem, string>
	{
		private const string DIVIDER = " • ";
		private const int CHOOSE_ONE = 1;
		private const int CHOOSE_ZERO = 0;

		private readonly string _required;
		private readonly string _optional;
		private readonly string _chooseExactly;
		private readonly string _chooseUpTo;
		private readonly string _chooseAtLeast;
		private readonly string _chooseRange;

		/// <summary>
		/// The six localized texts are looked up once here and reused for every conversion.
		/// </summary>
		public OptionGroupHeaderSubtitleTextValueConverter(IMvxLanguageBinder languageBinder)
		{
			_required = languageBinder.GetText("OptionGroupHeaderSubtitle_Required");
			_optional = languageBinder.GetText("OptionGroupHeaderSubtitle_Optional");
			_chooseExactly = languageBinder.GetText("OptionGroupHeaderSubtitle_ChooseExactlyX");
			_chooseUpTo = languageBinder.GetText("OptionGroupHeaderSubtitle_ChooseUpToX");
			_chooseAtLeast = languageBinder.GetText("OptionGroupHeaderSubtitle_ChooseAtLeastX");
			_chooseRange = languageBinder.GetText("OptionGroupHeaderSubtitle_ChooseRange");
		}

		protected override string Convert(IHeaderItem item, Type targetType, object parameter, CultureInfo culture)
		{
			var requiredText = item.Required ? _required : _optional;
			var instructionText = item.DisplayInstructions ? GetInstructionText(item) : string.Empty;

			// When the instruction text is blank, the divider is left out and only the required or
			// optional text remains.
			return string.IsNullOrWhiteSpace(instructionText) ? requiredText : requiredText + DIVIDER + instructionText;
		}

        private string GetInstructionText(IHeaderItem item)
        {
            // Missing counts are treated as zero. A zero minimum or maximum means that bound is
            // not set.
            int minSelects = item.MinSelects ?? CHOOSE_ZERO,
                maxSelects = item.MaxSelects ?? CHOOSE_ZERO,
                optionCount = item.OptionCount ?? CHOOSE_ZERO;

            // A group with exactly one option shows no instruction.
            if (optionCount == CHOOSE_ONE)
                return string.Empty;

            // Bounds above the option count are clamped to it. For example, min 7 and max 9 with 4
            // options become 4 and 4, giving "choose exactly 4".
            if(optionCount > CHOOSE_ZERO)
            {
                minSelects = (minSelects > optionCount) ? optionCount : minSelects;
                maxSelects = (maxSelects > optionCount) ? optionCount : maxSelects;
            }

			// The order of checks matters. A required group with no bounds reads as "choose
			// exactly 1". Exactly must come before AtLeast, because min equal to max equal to the
			// count matches both.
			if (IsRadioButton(item.Required, minSelects, maxSelects))
                return string.Format(_chooseExactly, CHOOSE_ONE);
            else if (ChooseExactly(minSelects, maxSelects))
                return string.Format(_chooseExactly, minSelects);
            else if (ChooseAtLeast(minSelects, maxSelects, optionCount))
                return string.Format(_chooseAtLeast, minSelects);
            else if (ChooseUpTo(minSelects, maxSelects, optionCount))
                return string.Format(_chooseUpTo, maxSelects);
            else if (ChooseRange(minSelects, maxSelects, optionCount))
                return string.Format(_chooseRange, minSelects, maxSelects);
            // Reached when neither bound is set and the group is not required.
            return string.Empty;
        }

        private bool IsRadioButton(bool required, int minSelects, int maxSelects)
        {
            return required && minSelects == CHOOSE_ZERO && maxSelects == CHOOSE_ZERO;
        }

        private bool ChooseExactly(int minSelects, int maxSelects)
        {
            return minSelects == maxSelects && minSelects != CHOOSE_ZERO;
        }

        private bool ChooseAtLeast(int minSelects, int maxSelects, int optionCount)
        {
            // A minimum with no maximum, or a maximum equal to the count, reads as at least. For
            // example, min 2 and max 5 of 5 give "at least 2".
            return minSelects != CHOOSE_ZERO && (maxSelects == CHOOSE_ZERO || maxSelects == optionCount);
        }

        private bool ChooseUpTo(int minSelects, int maxSelects, int optionCount)
        {
            // Only a maximum, below the count, reads as up to. For example, min 0 and max 3 of 5
            // give "up to 3".
            return minSelects == CHOOSE_ZERO && maxSelects != CHOOSE_ZERO && maxSelects != optionCount;
        }

        private bool ChooseRange(int minSelects, int maxSelects, int optionCount)
        {
            // Both bounds set, different and the maximum below the count, reach the range text.
            // For example, min 1 and max 3 of 5 fill the range format with 1 and 3.
            return minSelects > CHOOSE_ZERO && maxSelects > CHOOSE_ZERO && maxSelects != optionCount;
        }
    }
}
