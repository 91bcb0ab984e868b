/*
 * Wraps a bound command so that it runs with an enum value named in the parameter.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using MvvmCross.Binding.ValueConverters;
using MvvmCross.Converters;

namespace AppCore.Converters
{
	public class EnumValueConverter : MvxValueConverter<ICommand, ICommand>
	{
		protected override ICommand Convert(ICommand value, Type targetType, object parameter, CultureInfo culture)
		{
			// The parameter is split on dots. All segments but the last form the type name, the
			// first segment names the assembly (or that name plus ".Droid"), and the last is the
			// member. For example, "A.B.Mode.Fast" looks up A.B.Mode in assembly A, then A.Droid.
			var split = ((string)parameter).Split('.');
			if (split.Length >= 2)
			{
				var typeName = string.Join(".", split.Take(split.Length - 1));
				var type = Type.GetType($"{typeName}, {split[0]}") ??
							Type.GetType($"{typeName}, {split[0]}.Droid");

				if (type != null)
					return new MvxWrappingCommand(value, Enum.Parse(type, split.Last()));
			}
			return base.Convert(value, targetType, parameter, culture);
		}
	}
}
