// Stand-in for the Jalterex conversion helper: turns text into a value of a given type.
using System;
using System.ComponentModel;

namespace Jalterex.WPF.Base.Utils
{
    public static class TypeConverter
    {
        public static object Convert(Type type, string value) => TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value);
    }
}
