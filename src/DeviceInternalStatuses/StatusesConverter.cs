using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using NORBETRA.Configurator.Converters.DeviceStatusConverters;
using log4net;
using Jalterex.Functional;
using Jalterex.Wpf.Localization;

namespace NORBETRA.Configurator.DeviceInternalStatuses
{
    /// <summary>
    /// Sorts device status readings into the display groups of Statuses, converting selected keys
    /// into readable values first.
    /// </summary>
    public class StatusesMapper
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IEnumerable<KeyValuePair<uint, InternalStatus>> _internalStatuses;
        private readonly IEnumerable<InternalStatus> _ioItemStatuses;
        private readonly IEnumerable<InternalStatus> _obdLvcanStatuses;
        private readonly ICollection<Sockets.Model.SocketsModelBase> _sockets;

        /// <summary>
        /// Arguments are kept as given, not copied; a null one surfaces only when GetStatuses runs
        /// and then comes back as a failed result.
        /// </summary>
        public StatusesMapper(IEnumerable<KeyValuePair<uint, InternalStatus>> internalStatuses, IEnumerable<InternalStatus> ioItemStatuses,
            IEnumerable<InternalStatus> obdLvcanStatuses, ICollection<Sockets.Model.SocketsModelBase> sockets)
        {
            _internalStatuses = internalStatuses;
            _ioItemStatuses = ioItemStatuses;
            _obdLvcanStatuses = obdLvcanStatuses;
            _sockets = sockets;
        }

        /// <summary>
        /// Exceptions while mapping, including an unknown group or a duplicate IO name, are logged
        /// and returned as a failed Result instead of thrown.
        /// </summary>
        public Result<Statuses> GetStatuses()
        {
            try
            {
                // ConvertStatusValues is lazy, so converter exceptions are raised inside the loop
                // below and still land in this try.
                var convertedValues = ConvertStatusValues();
                var statuses = new Statuses
                {
                    DeviceInfo = new Dictionary<string, object>(),
                    GnssInfo = new List<Dictionary<string, Dictionary<string, object>>>(),
                    GsmInfo = new List<Dictionary<string, List<KeyValuePair<string, object>>>>(),
                    IoInfo = new Dictionary<string, object>(),
                    ExternalIoInfo = new Dictionary<string, object>()
                };

                var gnssStatus = new Dictionary<string, object>();
                var satellitesVisible = new Dictionary<string, object>();
                var satellitesInUse = new Dictionary<string, object>();
                var location = new Dictionary<string, object>();
                var gsmStatus = new List<KeyValuePair<string, object>>();
                var gprsTraffic = new List<KeyValuePair<string, object>>();
                var records = new List<KeyValuePair<string, object>>();
                var smsCount = new List<KeyValuePair<string, object>>();

                foreach (var item in convertedValues)
                {
                    var statusName = LanguageDictionary.Current.Translate(item.Name, null, item.Name);
                    switch (item.Group)
                    {
                        case InternalStatusGroup.DeviceInfo:
                            AddIfNotExists(statuses.DeviceInfo, statusName, item.Value);
                            break;
                        case InternalStatusGroup.GnssStatus:
                            // Dictionary groups keep the first value when two statuses translate
                            // to the same name; later ones are dropped.
                            AddIfNotExists(gnssStatus, statusName, item.Value);
                            break;
                        case InternalStatusGroup.SatellitesVisible:
                            AddIfNotExists(satellitesVisible, statusName, item.Value);
                            break;
                        case InternalStatusGroup.SatellitesInUse:
                            AddIfNotExists(satellitesInUse, statusName, item.Value);
                            break;
                        case InternalStatusGroup.Location:
                            AddIfNotExists(location, statusName, item.Value);
                            break;
                        case InternalStatusGroup.GsmStatus:
                            // List groups keep every entry in arrival order, duplicates included.
                            gsmStatus.Add(new KeyValuePair<string, object>(statusName, item.Value));
                            break;
                        case InternalStatusGroup.GprsTraffic:
                            gprsTraffic.Add(new KeyValuePair<string, object>(statusName, item.Value));
                            break;
                        case InternalStatusGroup.Records:
                            records.Add(new KeyValuePair<string, object>(statusName, item.Value));
                            break;
                        case InternalStatusGroup.SmsCount:
                            smsCount.Add(new KeyValuePair<string, object>(statusName, item.Value));
                            break;
                        case InternalStatusGroup.IoInfo:
                            AddIfNotExists(statuses.IoInfo, statusName, item.Value);
                            break;
                        case InternalStatusGroup.ObdLvcanInfo:
                            AddIfNotExists(statuses.ExternalIoInfo, statusName, item.Value);
                            break;
                        // These groups are read but never displayed.
                        case InternalStatusGroup.Internal:
                        case InternalStatusGroup.Maintanence:
                            break;
                        // A group value not listed here fails the whole mapping.
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }

                // Group order here is display order; every group is added even when empty, and its
                // heading is not translated.
                statuses.GnssInfo.Add(GenerateGroup("Gnss status", gnssStatus));
                statuses.GnssInfo.Add(GenerateGroup("Satellites visible", satellitesVisible));
                statuses.GnssInfo.Add(GenerateGroup("Satellites in use", satellitesInUse));
                statuses.GnssInfo.Add(GenerateGroup("Location", location));

                statuses.GsmInfo.Add(GenerateGroup("GSM status", gsmStatus));
                statuses.GsmInfo.Add(GenerateGroup("GPRS traffic", gprsTraffic));
                statuses.GsmInfo.Add(GenerateGroup("Records", records));
                statuses.GsmInfo.Add(GenerateGroup("SMS count", smsCount));

                var socketStatuses = new List<KeyValuePair<string, object>>();

                foreach (var socket in _sockets)
                {
                    // A "Type" entry precedes the socket's own entry only when its type is
                    // visible, so "Type" can appear once per socket.
                    if (socket.TypeVisibility == Visibility.Visible)
                    {
                        socketStatuses.Add(new KeyValuePair<string, object>("Type", socket.Type));
                    }

                    socketStatuses.Add(new KeyValuePair<string, object>(socket.SocketLabel, socket.Socket));
                }

                statuses.GsmInfo.Add(GenerateGroup("Sockets", socketStatuses));

                // Names are used untranslated; Dictionary.Add throws if a name is already present
                // from the loop above or from either list, and a null Value throws too.
                foreach (var ioItemStatus in _ioItemStatuses)
                {
                    statuses.IoInfo.Add(ioItemStatus.Name, ioItemStatus.Value.ToString());
                }

                foreach (var obdLvcanStatus in _obdLvcanStatuses)
                {
                    statuses.IoInfo.Add(obdLvcanStatus.Name, obdLvcanStatus.Value.ToString());
                }

                return Result.Ok(statuses);
            }
            catch (Exception e)
            {
                Log.ErrorFormat("Failed to map statuses. Error: {0}", e);
                return Result.Fail<Statuses>(e.ToString());
            }
        }

        /// <summary>
        /// Wraps one group under its heading, in the same shape as the list overload below.
        /// </summary>
        private static Dictionary<string, Dictionary<string, object>> GenerateGroup(string name, Dictionary<string, object> items)
        {
            return new Dictionary<string, Dictionary<string, object>>
            {
                { name, items }
            };
        }

        /// <summary>
        /// Keeps the first value for a key and silently ignores later ones.
        /// </summary>
        private void AddIfNotExists(Dictionary<string, object> dictionary, string key, object value)
        {
            if (dictionary.ContainsKey(key))
            {
                return;
            }

            dictionary.Add(key, value);
        }

        private static Dictionary<string, List<KeyValuePair<string, object>>> GenerateGroup(string name, List<KeyValuePair<string, object>> items)
        {
            return new Dictionary<string, List<KeyValuePair<string, object>>>
            {
                { name, items }
            };
        }

        /// <summary>
        /// A key is handled by the first entry listing it. 0x0303 and 0x0304 also appear in
        /// MultiValueConverters, so they can show both alone and combined. Converter instances are
        /// static and shared by every mapper.
        /// </summary>
        private static readonly List<ValueConverterKeysPair> ValueConverters = new List<ValueConverterKeysPair>
        {
            new ValueConverterKeysPair(new RtcTimeConverter(), 0x0303),
            new ValueConverterKeysPair(new TimeConverter(),  0x0304, 0x0102),
            new ValueConverterKeysPair(new ModuleStatusConverter(), 0x101),
            new ValueConverterKeysPair(new FixStatusConverter(), 0x0100),
            new ValueConverterKeysPair(new ModemStatusConverter(), 0x200),
            new ValueConverterKeysPair(new SimStateConverter(), 0x0201),
            new ValueConverterKeysPair(new GprsStatusConverter(), 0x0204),
            new ValueConverterKeysPair(new SignalLevelConverter(), 0x0203),
            new ValueConverterKeysPair(new RtcTimeConverter(), 0x021E, 0x021F),
            new ValueConverterKeysPair(new StorageConverter(), 0x0220, 0x0221),
            new ValueConverterKeysPair(new LatitudeConverter(), 0x0109),
            new ValueConverterKeysPair(new LongitudeConverter(), 0x010A),
            new ValueConverterKeysPair(new LvCanSwVersionConverter(), 0x0229),
            new ValueConverterKeysPair(new StatusesFormatterToMv(), 0x0305),
            new ValueConverterKeysPair(new StatusesFormatterToMv(), 0x0306),
        };

        /// <summary>
        /// Each entry receives the readings of its keys in the listed order, and the first key's
        /// reading supplies the group of the combined result. Keys listed only here are hidden on
        /// their own and shown only in combined form.
        /// </summary>
        private static readonly List<MultiValueConverterKeysPair> MultiValueConverters = new List<MultiValueConverterKeysPair>
        {
            new MultiValueConverterKeysPair(new StartTimeConverter(), 0x0303, 0x0304), // Mv connect time and duration
            new MultiValueConverterKeysPair(new SdStorageConverter(), 0x0309, 0x030A, 0x030B), // SdStorage and sd
            new MultiValueConverterKeysPair(new BatteryChargeStatusConverter(), 0x0307, 0x0308), // Battery status
            new MultiValueConverterKeysPair(new TotalGpsConverter(), 0x0104),
            new MultiValueConverterKeysPair(new TotalTrafficConverter(), 0x0220, 0x0221),
            new MultiValueConverterKeysPair(new TotalUIntConverter(), 0x0223, 0x0222)
        };

        //These values get converted via multiple value converters,
        //so this list is needed to not duplicate displayed values
        private static readonly List<uint> DuplicateValues = new List<uint>
        {
            0x0220, 0x0221, 0x0222, 0x0223
        };

        /// <summary>
        /// Single-key conversions come first in input order, then one combined result per multi-key
        /// converter; in list groups this fixes display order. _internalStatuses is enumerated
        /// again for every multi-key lookup, so it must yield the same items each time.
        /// </summary>
        private IEnumerable<InternalStatus> ConvertStatusValues()
        {
            var valueConverterKeys = ValueConverters.SelectMany(x => x.Keys).ToArray();
            var multiValueConverterKeys = MultiValueConverters.SelectMany(x => x.Keys).ToArray();

            foreach (var internalStatusPair in _internalStatuses)
            {
                if (valueConverterKeys.Contains(internalStatusPair.Key))
                {
                    // Picks the first entry listing the key, so a key added to two entries uses
                    // the earlier one.
                    var converter = ValueConverters.First(x => x.Keys.Contains(internalStatusPair.Key)).Converter;

                    // A result that is not an InternalStatus drops the reading altogether.
                    if (converter.Convert(internalStatusPair.Value, null, null, null) is InternalStatus internalStatusResult)
                    {
                        // Name and group come from the source reading, so converters need not set
                        // them.
                        internalStatusResult.Name = internalStatusPair.Value.Name;
                        internalStatusResult.Group = internalStatusPair.Value.Group;

                        yield return internalStatusResult;
                    }
                }
                else if (DuplicateValues.Contains(internalStatusPair.Key))
                {
                    // Reached only for 0x0222 and 0x0223, which stay visible unconverted besides
                    // their combined value; 0x0220 and 0x0221 are taken by the branch above.
                    yield return internalStatusPair.Value;
                }
                else if (!multiValueConverterKeys.Contains(internalStatusPair.Key))
                {
                    // Any key outside both converter tables passes through unchanged.
                    yield return internalStatusPair.Value;
                }
            }

            foreach (var multiValueConverter in MultiValueConverters)
            {
                object[] parameters = new object[multiValueConverter.Keys.Length];

                for (int i = 0; i < multiValueConverter.Keys.Length; i++)
                {
                    // A missing key yields a default pair, so that parameter is null; a null first
                    // parameter makes the group cast below throw, failing the whole mapping.
                    var internalStatusPair = _internalStatuses.FirstOrDefault(x => x.Key == multiValueConverter.Keys[i]);
                    parameters[i] = internalStatusPair.Value;
                }

                if (multiValueConverter.Converter.Convert(parameters, null, null, null) is InternalStatus convertResult)
                {
                    // The combined result keeps its converter-given name; only the group is taken
                    // from the first key.
                    convertResult.Group = ((InternalStatus)parameters[0]).Group;
                    yield return convertResult;
                }
            }
        }
    }

    /// <summary>
    /// Binds one single-value converter to every key it handles.
    /// </summary>
    public class ValueConverterKeysPair
    {
        public uint[] Keys { get; set; }

        public IValueConverter Converter { get; set; }

        public ValueConverterKeysPair(IValueConverter converter, params uint[] keys)
        {
            Keys = keys;
            Converter = converter;
        }
    }

    /// <summary>
    /// Binds a multi-value converter to its keys; key order is the order of values passed to
    /// Convert.
    /// </summary>
    public class MultiValueConverterKeysPair
    {
        public uint[] Keys { get; set; }

        public IMultiValueConverter Converter { get; set; }

        public MultiValueConverterKeysPair(IMultiValueConverter converter, params uint[] keys)
        {
            Keys = keys;
            Converter = converter;
        }
    }
}
