/*
 * Converter that picks one of two values written in the binding parameter as
 * "trueValue,falseValue", turning the chosen part into T with the supplied function.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;

namespace AppCoreUI.Droid
{
    public class BooleanToParameterizedTypeValueConverter<T> : MvxValueConverter<bool, T>
    {
        private Func<object, T> _getParameter;

        public BooleanToParameterizedTypeValueConverter(Func<object, T> getParameter)
        {
            _getParameter = getParameter;
        }

        protected override T Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            if (_getParameter == null)
                return default;

            // The parameter "Red,Blue" with a value of false returns the function's result for
            // "Blue"; both parts are passed to the function whichever one is chosen.
            var parameters = parameter.ToString().Split(',');
            var trueValue = _getParameter(parameters[0]);
            var falseValue = _getParameter(parameters[1]);

            return value == true
                ? trueValue
                : falseValue;
        }
    }
}
