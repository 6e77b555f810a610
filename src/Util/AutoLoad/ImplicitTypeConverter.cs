using System;
using System.ComponentModel;

namespace Lantavik.Util.AutoLoad
{
    /// <summary>
    /// Convert objects into other objects via the <see cref="TypeConverter"/> registered for the target type
    /// with <see cref="TypeConverterAttribute"/>.
    /// </summary>
    internal static class ImplicitTypeConverter
    {
        /// <summary>
        /// Attempt to convert the given object to the given type using the type converter of the type.
        /// </summary>
        public static object ConvertToType(object value, Type type)
        {
            ArgumentValidator.AssertNotNull(type, "type");

            // Null values and values already assignable to the type pass through unchanged, with
            // no converter lookup.
            if (value == null || type.IsAssignableFrom(value.GetType()))
            {
                return value;
            }

            var converter = GetTypeConverter(type);
            if (converter != null && converter.CanConvertFrom(value.GetType()))
            {
                value = converter.ConvertFrom(value);
                return value;
            }

            // Null here means no conversion was possible, which callers cannot tell apart from a
            // null input.
            return null;
        }

        /// <summary>
        /// Get the <see cref="TypeConverter"/> for the given type. Reflection is used to see if the type has the
        /// <see cref="TypeConverterAttribute"/>; if so the registered type converter is loaded, otherwise a
        /// <see cref="FromStringConverter"/> is returned.
        /// </summary>
        public static TypeConverter GetTypeConverter(Type type)
        {
           
            // Only an attribute declared on the type itself counts, because inherit is false.
            var typeConverterAttribute = (TypeConverterAttribute)System.Attribute.GetCustomAttribute(type, typeof(TypeConverterAttribute), false);
            if (typeConverterAttribute != null)
            {
                // If the converter type name fails to resolve, the code falls back to
                // FromStringConverter. Construction errors are swallowed and lead to the same
                // fallback.
                try
                {
                    var converterType = Type.GetType(typeConverterAttribute.ConverterTypeName, false);
                    if (converterType != null)
                    {
                        return Activator.CreateInstance(converterType) as TypeConverter;
                    }
                }
                catch (Exception)
                {
                }
            }

            return new FromStringConverter(type);
        }
    }
}
