/*
 * Turns a list of images into accessibility text with the GetAccessibilityLabel extension. The
 * image group is the binding parameter's string form, or "mobile-app" when no parameter is given.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using AppCore.ViewModels.Adapters;
using AppCore.Extensions;
using MvvmCross.Converters;
using MibeRex.Entities;

namespace AppCore.Converters
{
    public class AdaEntityImageValueConverter : MvxValueConverter<IList<Image>, string>
    {
        private const string DefaultGroupName = "mobile-app";
        
        protected override string Convert(IList<Image> images, Type targetType, object parameter, CultureInfo culture)
        {
            var imageGroup = (parameter ?? DefaultGroupName).ToString();
            return images.GetAccessibilityLabel(imageGroup);
        }
    }
}
