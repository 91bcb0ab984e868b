/*
 * Resolves an image URL from a bound image list for the image group named by the parameter. When
 * no parameter is given, the group is "mobile-app".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using AppCore.Extensions;
using MibeRex.Entities;
using MvvmCross.Converters;

namespace AppCore.Converters
{
	public class EntityImageValueConverter : MvxValueConverter
	{
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var images = value as IList<Image>;
			var imageGroup = (parameter ?? "mobile-app").ToString();

			return images.GetImageUrl(imageGroup);
		}
	}
}
