/*
 * Shows each value of an enum that names this converter as the Resource string called
 * "<enum type name>_<value name>", or as the value's own name where there is no such string, and
 * turns such a text back into the value.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace NinjaTrader.Custom
{
    public class ResourceEnumConverter : EnumConverter
    {
        public ResourceEnumConverter(Type type) : base(type) { }

        string Text(object value)
        {
            string name = Enum.GetName(EnumType, value);
            return Resource.ResourceManager.GetString(EnumType.Name + "_" + name) ?? name;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value != null && EnumType.IsInstanceOfType(value))
                return Text(value);
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = value as string;
            if (text != null)
                foreach (object v in Enum.GetValues(EnumType))
                    if (Text(v) == text) return v;
            return base.ConvertFrom(context, culture, value);
        }
    }
}
