/*
 * Returns the first item of a ValueTuple<T, T> parameter for true and the second item for false.
 * Any other parameter gives default(T).
 */
using System;
using System.Globalization;
using AppCore.ViewModels.Adapters;
using MvvmCross.Converters;

namespace AppCore.Converters
{
    public class BoolIfElseValueConverter<T> : MvxValueConverter<bool, T>
    {
        protected override T Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            
            if(!(parameter is ValueTuple<T, T> options))
                return default(T);

            return value ? options.Item1 : options.Item2;
        }
    }
}
