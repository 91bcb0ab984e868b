using System;
using System.ComponentModel;
using System.Globalization;

namespace MibeRex.Converters
{
    /// <summary>
    /// Converts a string-backed type from and to its text, through its (string) constructor and
    /// ToString, so that JSON reads and writes it as a plain string.
    /// </summary>
    public class StringTypeConverter : TypeConverter
    {
        private readonly Type _type;

        public StringTypeConverter(Type type)
        {
            _type = type;
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            return value is string text ? Activator.CreateInstance(_type, text) : base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            return destinationType == typeof(string) ? value?.ToString() : base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
