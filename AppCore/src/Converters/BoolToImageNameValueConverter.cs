/*
 * Maps a boolean to an image file name built from the parameter: "star" gives "star_selected.png"
 * for true and "star.png" for false.
 */
using System;
using MvvmCross.Converters;
using System.Globalization;
using AppCore.ViewModels.Adapters;

namespace AppCore.Converters
{
    public class BoolToImageNameValueConverter : MvxValueConverter<bool, string>
    {
        protected override string Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            return value
                ? $"{parameter}_selected.png"
                : $"{parameter}.png";
        }
    }
}
