using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using Jalterex.Wpf.Localization;
using NORBETRA.Configurator.DeviceInternalStatuses;

namespace NORBETRA.Configurator.Converters.DeviceStatusConverters
{
    /// <summary>
    /// Turns one status into a new status whose value is the shown text; gives null when the status
    /// or its value is missing.
    /// </summary>
    public abstract class StatusValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is InternalStatus status) || status.Value == null)
            {
                return null;
            }
            return new InternalStatus(status.Name, ConvertValue(status.Value), status.Group);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        protected abstract string ConvertValue(object value);

        internal static double ToDouble(object value) => System.Convert.ToDouble(value, CultureInfo.InvariantCulture);

        /// <summary>Unix time in seconds, shown as UTC date and time.</summary>
        internal static string FormatTime(double unixSeconds) =>
            DateTimeOffset.FromUnixTimeSeconds((long)unixSeconds).UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

        /// <summary>Bytes in the largest unit that keeps the number at or above 1.</summary>
        internal static string FormatSize(double bytes)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            var unit = 0;
            while (bytes >= 1024 && unit < units.Length - 1)
            {
                bytes /= 1024;
                unit++;
            }
            return string.Format(CultureInfo.InvariantCulture, "{0:0.##} {1}", bytes, units[unit]);
        }

        /// <summary>The text a code stands for, or the code itself when it has none.</summary>
        internal static string Lookup(IReadOnlyDictionary<int, string> texts, object value) =>
            texts.TryGetValue((int)ToDouble(value), out var text) ? text : System.Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    /// <summary>RTC and record times: Unix seconds to date and time.</summary>
    public class RtcTimeConverter : StatusValueConverter
    {
        protected override string ConvertValue(object value) => FormatTime(ToDouble(value));
    }

    /// <summary>Uptime and fix time: seconds to a duration.</summary>
    public class TimeConverter : StatusValueConverter
    {
        protected override string ConvertValue(object value)
        {
            var time = TimeSpan.FromSeconds(ToDouble(value));
            return string.Format(CultureInfo.InvariantCulture, "{0}d {1:hh\\:mm\\:ss}", (int)time.TotalDays, time);
        }
    }

    public class ModuleStatusConverter : StatusValueConverter
    {
        private static readonly Dictionary<int, string> Texts = new Dictionary<int, string> { { 0, "Off" }, { 1, "On" }, { 2, "Sleep" } };

        protected override string ConvertValue(object value) => Lookup(Texts, value);
    }

    public class FixStatusConverter : StatusValueConverter
    {
        private static readonly Dictionary<int, string> Texts = new Dictionary<int, string> { { 0, "No fix" }, { 1, "2D fix" }, { 2, "3D fix" } };

        protected override string ConvertValue(object value) => Lookup(Texts, value);
    }

    public class ModemStatusConverter : StatusValueConverter
    {
        private static readonly Dictionary<int, string> Texts = new Dictionary<int, string> { { 0, "Off" }, { 1, "Starting" }, { 2, "Ready" }, { 3, "Registered" } };

        protected override string ConvertValue(object value) => Lookup(Texts, value);
    }

    public class SimStateConverter : StatusValueConverter
    {
        private static readonly Dictionary<int, string> Texts = new Dictionary<int, string> { { 0, "Not inserted" }, { 1, "Ready" }, { 2, "PIN required" }, { 3, "PUK required" } };

        protected override string ConvertValue(object value) => Lookup(Texts, value);
    }

    public class GprsStatusConverter : StatusValueConverter
    {
        private static readonly Dictionary<int, string> Texts = new Dictionary<int, string> { { 0, "Not connected" }, { 1, "Connected" } };

        protected override string ConvertValue(object value) => Lookup(Texts, value);
    }

    /// <summary>Signal level 0..5 as bars.</summary>
    public class SignalLevelConverter : StatusValueConverter
    {
        protected override string ConvertValue(object value) => string.Format(CultureInfo.InvariantCulture, "{0}/5", value);
    }

    /// <summary>Data amounts: bytes to a size.</summary>
    public class StorageConverter : StatusValueConverter
    {
        protected override string ConvertValue(object value) => FormatSize(ToDouble(value));
    }

    /// <summary>Whole numbers are 1e-7 degrees, others degrees.</summary>
    public abstract class CoordinateConverter : StatusValueConverter
    {
        protected abstract string Hemispheres { get; }

        protected override string ConvertValue(object value)
        {
            var degrees = value is double || value is float ? ToDouble(value) : ToDouble(value) / 10000000;
            return string.Format(CultureInfo.InvariantCulture, "{0:0.0000000}° {1}", Math.Abs(degrees), Hemispheres[degrees < 0 ? 1 : 0]);
        }
    }

    public class LatitudeConverter : CoordinateConverter
    {
        protected override string Hemispheres => "NS";
    }

    public class LongitudeConverter : CoordinateConverter
    {
        protected override string Hemispheres => "EW";
    }

    /// <summary>CAN adapter software version: high byte major, low byte minor.</summary>
    public class LvCanSwVersionConverter : StatusValueConverter
    {
        protected override string ConvertValue(object value)
        {
            var version = (int)ToDouble(value);
            return string.Format(CultureInfo.InvariantCulture, "{0}.{1:00}", version >> 8, version & 0xFF);
        }
    }

    /// <summary>Voltages in millivolts.</summary>
    public class StatusesFormatterToMv : StatusValueConverter
    {
        protected override string ConvertValue(object value) => string.Format(CultureInfo.InvariantCulture, "{0} mV", value);
    }

    /// <summary>A status name key as the user reads it; the key itself when it has no text.</summary>
    public class StatusNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            LanguageDictionary.Current.Translate((string)value, null, (string)value);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>A status tooltip key as the user reads it; no tooltip when it has no text.</summary>
    public class StatusToolTipConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            LanguageDictionary.Current.Translate((string)value);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
