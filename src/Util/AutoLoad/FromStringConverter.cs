/*
 * Serves as a TypeConverter that accepts only strings, for a target type fixed at construction.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Lantavik.Util.AutoLoad
{
    /// <summary>
    /// Converts a string to the given type: an enum by name, anything else through
    /// Convert.ChangeType.
    /// </summary>
    public class FromStringConverter : TypeConverter
    {
        private readonly Type type;

        public FromStringConverter(Type type)
        {
            this.type = type;
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var text = value as string;
            if (text == null)
            {
                return base.ConvertFrom(context, culture, value);
            }
            if (type.IsEnum)
            {
                // Enum names are matched without regard to case.
                return Enum.Parse(type, text, true);
            }
            // A null culture falls back to the invariant culture, so "1.5" parses the same way on
            // every device.
            return Convert.ChangeType(text, type, culture ?? CultureInfo.InvariantCulture);
        }
    }
}
