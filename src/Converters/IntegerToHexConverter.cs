/*
 * Shows integer values as fixed-width uppercase hex text for WPF bindings and parses edited hex
 * back into the binding's integer type. Convert chooses the width from the value's runtime type,
 * while ConvertBack chooses the parse type from targetType.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace NORBETRA.Configurator.Converters
{
    public class IntegerToHexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                // The width is two digits per byte, so int 255 becomes "000000FF"; negative signed
                // values print their two's complement bits, so sbyte -1 becomes "FF".
                case long v:
                    return v.ToString("X16");
                case ulong v:
                    return v.ToString("X16");
                case int v:
                    return v.ToString("X8");
                case uint v:
                    return v.ToString("X8");
                case short v:
                    return v.ToString("X4");
                case ushort v:
                    return v.ToString("X4");
                case byte v:
                    return v.ToString("X2");
                case sbyte v:
                    return v.ToString("X2");
                // Null and non-integral values fall through to UnsetValue.
                default:
                    return DependencyProperty.UnsetValue;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-string or blank input returns UnsetValue rather than attempting a parse.
            if (!(value is string s) || string.IsNullOrWhiteSpace(s)) return DependencyProperty.UnsetValue;

            // HexNumber rejects a "0x" prefix, and invalid or oversized text throws; "FF" parsed
            // as sbyte gives -1, matching Convert.
            if (targetType == typeof(long))
                return long.Parse(s, NumberStyles.HexNumber);
            if (targetType == typeof(ulong))
                return ulong.Parse(s, NumberStyles.HexNumber);
            if (targetType == typeof(int))
                return int.Parse(s, NumberStyles.HexNumber);
            if (targetType == typeof(uint))
                return uint.Parse(s, NumberStyles.HexNumber);
            if (targetType == typeof(short))
                return short.Parse(s, NumberStyles.HexNumber);
            if (targetType == typeof(ushort))
                return ushort.Parse(s, NumberStyles.HexNumber);
            if (targetType == typeof(byte))
                return byte.Parse(s, NumberStyles.HexNumber);
            if (targetType == typeof(sbyte))
                return sbyte.Parse(s, NumberStyles.HexNumber);

            return DependencyProperty.UnsetValue;
        }
    }
}
