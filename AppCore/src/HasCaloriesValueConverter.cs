/*
 * Reports true when the item has a base or a maximum calorie value; a null item gives false.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
using MibeRex;
     
namespace AppCore
{
    public class HasCaloriesValueConverter : MvxValueConverter<ICalorieItem, bool>
    {
        protected override bool Convert(ICalorieItem value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.BaseCalories != null || value?.MaxCalories != null;
        }
    }
}
