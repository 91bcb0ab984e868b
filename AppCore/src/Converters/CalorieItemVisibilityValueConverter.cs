/*
 * Shows calorie text only when CalorieItemValueConverter produces non-blank text for the item.
 * Values that are not an ICalorieItem fall back to the base visibility rule.
 */
using MibeRex;

namespace AppCore.Converters
{
    public class CalorieItemVisibilityValueConverter : VisibilityValueConverter
    {
        private CalorieItemValueConverter _converter;

        public CalorieItemVisibilityValueConverter(CalorieItemValueConverter calorieItemValueConverter)
        {
            _converter = calorieItemValueConverter;
        }

        protected override bool IsATrueValue(object value, object parameter, bool defaultValue)
        {

            if(!(value is ICalorieItem calorieItem))
                return base.IsATrueValue(value, parameter, defaultValue);

            // The protected Convert shown for the calorie converter does not use targetType,
            // parameter or culture, so nulls are passed for them.
            return !string.IsNullOrWhiteSpace(_converter.Convert(calorieItem, null, null, null) as string);
        }
    }
}
