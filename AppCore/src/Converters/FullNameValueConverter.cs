/*
 * Joins a User's first and last name with one space. Non-User values give null, and a null part
 * leaves a stray space, e.g. "Ann ".
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
using AppCore.Data.Entities;

namespace AppCore.Converters
{
	public class FullNameValueConverter : MvxValueConverter
	{
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var user = value as User;
			if (user == null)
			{
				return null;
			}
			return $"{user.FirstName} {user.LastName}";
		}
	}
}
