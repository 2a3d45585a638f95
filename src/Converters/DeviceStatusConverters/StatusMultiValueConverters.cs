using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using NORBETRA.Configurator.DeviceInternalStatuses;

namespace NORBETRA.Configurator.Converters.DeviceStatusConverters
{
    /// <summary>
    /// Joins several statuses, in key order, into one new status named by the converter; gives null
    /// when any of them or its value is missing.
    /// </summary>
    public abstract class StatusMultiValueConverter : IMultiValueConverter
    {
        protected abstract string Name { get; }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var statuses = values.OfType<InternalStatus>().Where(x => x.Value != null).ToArray();
            if (statuses.Length != values.Length)
            {
                return null;
            }
            return new InternalStatus(Name, ConvertValues(statuses.Select(x => StatusValueConverter.ToDouble(x.Value)).ToArray()));
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        protected abstract string ConvertValues(double[] values);
    }

    /// <summary>RTC time less uptime: when the device started.</summary>
    public class StartTimeConverter : StatusMultiValueConverter
    {
        protected override string Name => "status.start_time";

        protected override string ConvertValues(double[] values) => StatusValueConverter.FormatTime(values[0] - values[1]);
    }

    /// <summary>Card state, free and total bytes.</summary>
    public class SdStorageConverter : StatusMultiValueConverter
    {
        protected override string Name => "status.sd_storage";

        protected override string ConvertValues(double[] values) => values[0] == 0
            ? "Not present"
            : $"{StatusValueConverter.FormatSize(values[1])} free of {StatusValueConverter.FormatSize(values[2])}";
    }

    /// <summary>Charge level in percent and charge status (0 not charging, 1 charging, 2 charged).</summary>
    public class BatteryChargeStatusConverter : StatusMultiValueConverter
    {
        private static readonly string[] Statuses = { "not charging", "charging", "charged" };

        protected override string Name => "status.battery";

        protected override string ConvertValues(double[] values) =>
            string.Format(CultureInfo.InvariantCulture, "{0} % ({1})", values[0], values[1] >= 0 && values[1] < Statuses.Length ? Statuses[(int)values[1]] : values[1].ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>GPS satellites in view.</summary>
    public class TotalGpsConverter : StatusMultiValueConverter
    {
        protected override string Name => "status.total_gps";

        protected override string ConvertValues(double[] values) => values.Sum().ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>Sent and received bytes together.</summary>
    public class TotalTrafficConverter : StatusMultiValueConverter
    {
        protected override string Name => "status.total_traffic";

        protected override string ConvertValues(double[] values) => StatusValueConverter.FormatSize(values.Sum());
    }

    /// <summary>Received and sent SMS together.</summary>
    public class TotalUIntConverter : StatusMultiValueConverter
    {
        protected override string Name => "status.total_sms";

        protected override string ConvertValues(double[] values) => values.Sum().ToString(CultureInfo.InvariantCulture);
    }
}
