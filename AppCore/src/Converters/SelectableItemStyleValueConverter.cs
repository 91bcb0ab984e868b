/*
 * Picks a selection style from the binding parameter: radiobutton in any letter case gives
 * RadioButton, and anything else, including null, gives CheckBox. The bound value itself is
 * ignored.
 */
using System;
using System.Globalization;
using AppCore.ViewModels.Adapters;
using MvvmCross.Converters;

namespace AppCore.Converters
{
	public class SelectableItemStyleValueConverter : MvxValueConverter
	{
		private const string RadioStyle = "radiobutton";

		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var style = parameter as string;
			if (null != style && style.ToLower() == RadioStyle)
			{
				return SelectionStyle.RadioButton;
			}
			return SelectionStyle.CheckBox;
		}
	}
}
