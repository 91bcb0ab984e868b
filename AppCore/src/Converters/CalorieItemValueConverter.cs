/*
 * Formats an item's calories as localized text, either as a single value or as a min-max range.
 * When the item adjusts its parent's calories, an adds or subtracts modifier is included. Convert
 * picks the form by which of BaseCalories and MaxCalories are set. The helpers print absolute
 * values, so the sign shows only through the modifier.
 */
using System;
using System.Globalization;
using MvvmCross.Localization;
using MibeRex;

namespace AppCore.Converters
{
    public class CalorieItemValueConverter : LanguageValueConverterBase<ICalorieItem, string>
    {
        private readonly string DefaultRangeSeparator = "-";

        public CalorieItemValueConverter(IMvxLanguageBinder languageBinder) : base(languageBinder)
        {

        }

        /// <summary>
        /// When neither value is set the result is an empty string, which
        /// CalorieItemVisibilityValueConverter treats as hidden.
        /// </summary>
        protected override string Convert(ICalorieItem item, Type targetType, object parameter, CultureInfo culture)
        {
            var hasBaseCalories = item.BaseCalories.HasValue;
            var hasMaxCalories = item.MaxCalories.HasValue;

            if (hasBaseCalories && !hasMaxCalories)
                return ConvertCalories(item.BaseCalories.Value, item.AdjustsParentCalories);

            if (!hasBaseCalories && hasMaxCalories)
                return ConvertCalories(item.MaxCalories.Value, item.AdjustsParentCalories);

            if (hasBaseCalories && hasMaxCalories)
                return ConvertCalorieRange(item.BaseCalories.Value, item.MaxCalories.Value, item.CaloriesSeparator, item.AdjustsParentCalories);
    
            return string.Empty;
        }

        /// <summary>
        /// Calories are printed as absolute values, so -50 with adjustsParent gives the subtracts
        /// modifier and 50.
        /// </summary>
        private string ConvertCalories(int calories, bool adjustsParent)
        {
            return adjustsParent 
                ? Language.GetText("FDA_Calories_WithModifier", GetModifier(calories), Math.Abs(calories)) 
                : Language.GetText("FDA_Calories", Math.Abs(calories));
        }

        private string ConvertCalorieRange(int baseCalories, int maxCalories, string caloriesSeparator,  bool adjustsParent)
        {
            // A null or blank separator on the item falls back to "-".
            var rangeSeparator = string.IsNullOrWhiteSpace(caloriesSeparator) ? DefaultRangeSeparator : caloriesSeparator;
            // A negative base swaps which value supplies each bound: base -80 and max -20 give min
            // 20 and max 80.
            var min = Math.Abs(baseCalories < 0 ? maxCalories : baseCalories);
            var max = Math.Abs(baseCalories < 0 ? baseCalories : maxCalories);

            // Equal magnitudes collapse to one figure, so base 100 with max 100 or -100 prints as
            // a single calorie value.
            if(Math.Abs(baseCalories) == Math.Abs(maxCalories))
                return ConvertCalories(baseCalories, adjustsParent);

            return adjustsParent 
                ? Language.GetText("FDA_Calorie_Range_WithModifier", GetModifier(baseCalories), min, rangeSeparator, max) 
                : Language.GetText("FDA_Calorie_Range", min, rangeSeparator, max);
        }

        /// <summary>
        /// The modifier depends only on the sign, and zero counts as adding.
        /// </summary>
        private string GetModifier(int calories)
        {
            return Language.GetText(calories < 0 ? "FDA_Subtracts_Modifier" : "FDA_Adds_Modifier");
        }
    }
}
