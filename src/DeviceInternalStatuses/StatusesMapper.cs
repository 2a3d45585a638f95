/*
 * Builds the grouped, translated device status view from raw internal statuses keyed by number.
 * ConvertStatusValues runs first and lazily: it passes each status through a single-value
 * converter, through unchanged, or drops it, and then adds one combined status per multi-value
 * converter. GetStatuses consumes that sequence and sorts each status by its group, either into
 * dictionaries (the first name wins) or into ordered lists. It then wraps each collection as a
 * named group and appends the sockets and the IO and OBD/LVCAN lists. The whole pass runs inside
 * one try block, so any failure yields a failed Result instead of an exception.
 */
using NORBETRA.Configurator.DeviceInternalStatuses.Sockets.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using Jalterex.Functional;
using Jalterex.Wpf.Localization;
using NORBETRA.Configurator.Converters.DeviceStatusConverters;
using System.Windows.Data;

namespace NORBETRA.Configurator.DeviceInternalStatuses
{
    public class StatusesMapper
    {
        /// <summary>
        /// Keyed by status number; enumerated once by ConvertStatusValues' main loop and again for
        /// every key lookup of every multi-value converter.
        /// </summary>
        private readonly IEnumerable<KeyValuePair<uint, InternalStatus>> _internalStatuses;
        private readonly IEnumerable<InternalStatus> _ioItemStatuses;
        private readonly IEnumerable<InternalStatus> _obdLvcanStatuses;
        private readonly ICollection<SocketsModelBase> _sockets;

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Maps keys to a converter that turns that key's single status into a display status. The
        /// lookup takes the first entry whose Keys contain the key, so entry order decides which
        /// converter wins for a key listed twice. Keys 771, 544 and 545 also appear in
        /// MultiValueConverters, so they produce both a single and a combined result.
        /// </summary>
        private static readonly List<ValueConverterKeysPair> ValueConverters = new List<ValueConverterKeysPair>
        {
            new ValueConverterKeysPair(new RtcTimeConverter(), 771),
            new ValueConverterKeysPair(new TimeConverter(), 772, 258),
            new ValueConverterKeysPair(new ModuleStatusConverter(), 257),
            new ValueConverterKeysPair(new FixStatusConverter(), 256),
            new ValueConverterKeysPair(new ModemStatusConverter(), 512),
            new ValueConverterKeysPair(new SimStateConverter(), 513),
            new ValueConverterKeysPair(new GprsStatusConverter(), 516),
            new ValueConverterKeysPair(new SignalLevelConverter(), 515),
            new ValueConverterKeysPair(new RtcTimeConverter(), 542, 543),
            new ValueConverterKeysPair(new StorageConverter(), 544, 545),
            new ValueConverterKeysPair(new LatitudeConverter(), 265),
            new ValueConverterKeysPair(new LongitudeConverter(), 266),
            new ValueConverterKeysPair(new LvCanSwVersionConverter(), 553),
            new ValueConverterKeysPair(new StatusesFormatterToMv(), 773),
            new ValueConverterKeysPair(new StatusesFormatterToMv(), 774)
        };

        /// <summary>
        /// Each converter receives the statuses of its keys in exactly the listed order, so the key
        /// order is the converter's argument order. The first key also supplies the result's group.
        /// </summary>
        private static readonly List<MultiValueConverterKeysPair> MultiValueConverters = new List<MultiValueConverterKeysPair>
        {
            new MultiValueConverterKeysPair(new StartTimeConverter(), 771, 772),
            new MultiValueConverterKeysPair(new SdStorageConverter(), 777, 778, 779),
            new MultiValueConverterKeysPair(new BatteryChargeStatusConverter(), 775, 776),
            new MultiValueConverterKeysPair(new TotalGpsConverter(), 260),
            new MultiValueConverterKeysPair(new TotalTrafficConverter(), 544, 545),
            new MultiValueConverterKeysPair(new TotalUIntConverter(), 547, 546)
        };

        public StatusesMapper(IEnumerable<KeyValuePair<uint, InternalStatus>> internalStatuses, IEnumerable<InternalStatus> ioItemStatuses, IEnumerable<InternalStatus> obdLvcanStatuses, ICollection<SocketsModelBase> sockets)
        {
            _internalStatuses = internalStatuses;
            _ioItemStatuses = ioItemStatuses;
            _obdLvcanStatuses = obdLvcanStatuses;
            _sockets = sockets;
        }

        /// <summary>
        /// Keys whose raw status is passed through unchanged even though a multi-value converter
        /// also uses them. 544 and 545 are caught earlier by the single-value branch, so only 546
        /// and 547 actually reach this check.
        /// </summary>
        private static readonly List<uint> DuplicateValues = new List<uint>
        {
            544,
            545,
            546,
            547
        };

        /// <summary>
        /// Any exception while mapping is logged and returned as a failed result rather than
        /// thrown. A duplicate translated name within one dictionary-backed group keeps its first value.
        /// </summary>
        public Result<Statuses> GetStatuses()
        {
            try
            {
                // ConvertStatusValues is an iterator, so every converter runs during the foreach
                // below, inside this try, and its exceptions become a failed result.
                var convertedInternalStatuses = ConvertStatusValues();

                var statuses = new Statuses
                {
                    DeviceInfo = new Dictionary<string, object>(),
                    GnssInfo = new List<Dictionary<string, Dictionary<string, object>>>(),
                    GsmInfo = new List<Dictionary<string, List<KeyValuePair<string, object>>>>(),
                    IoInfo = new Dictionary<string, object>(),
                    ExternalIoInfo = new Dictionary<string, object>()
                };

                var gnssStatusItems = new Dictionary<string, object>();
                var satellitesVisible = new Dictionary<string, object>();
                var satellitesInUse = new Dictionary<string, object>();
                var locationItems = new Dictionary<string, object>();

                // Unlike the dictionary-backed groups, these lists keep every entry in arrival
                // order, including repeated names.
                var gsmStatusItems = new List<KeyValuePair<string, object>>();
                var gprsTrafficItems = new List<KeyValuePair<string, object>>();
                var recordsItems = new List<KeyValuePair<string, object>>();
                var smsCountItems = new List<KeyValuePair<string, object>>();

                foreach (var status in convertedInternalStatuses)
                {
                    // The untranslated name serves as the fallback text. Two different names that
                    // translate to the same text collide, and a dictionary-backed group keeps only
                    // the first of them.
                    var nameText = LanguageDictionary.Current.Translate(status.Name, null, status.Name);
                    switch (status.Group)
                    {
                        case InternalStatusGroup.DeviceInfo:
                            AddIfNotExists(statuses.DeviceInfo, nameText, status.Value);
                            break;
                        case InternalStatusGroup.GnssStatus:
                            AddIfNotExists(gnssStatusItems, nameText, status.Value);
                            break;
                        case InternalStatusGroup.SatellitesVisible:
                            AddIfNotExists(satellitesVisible, nameText, status.Value);
                            break;
                        case InternalStatusGroup.SatellitesInUse:
                            AddIfNotExists(satellitesInUse, nameText, status.Value);
                            break;
                        case InternalStatusGroup.Location:
                            AddIfNotExists(locationItems, nameText, status.Value);
                            break;
                        case InternalStatusGroup.GsmStatus:
                            gsmStatusItems.Add(new KeyValuePair<string, object>(nameText, status.Value));
                            break;
                        case InternalStatusGroup.GprsTraffic:
                            gprsTrafficItems.Add(new KeyValuePair<string, object>(nameText, status.Value));
                            break;
                        case InternalStatusGroup.Records:
                            recordsItems.Add(new KeyValuePair<string, object>(nameText, status.Value));
                            break;
                        case InternalStatusGroup.SmsCount:
                            smsCountItems.Add(new KeyValuePair<string, object>(nameText, status.Value));
                            break;
                        case InternalStatusGroup.IoInfo:
                            AddIfNotExists(statuses.IoInfo, nameText, status.Value);
                            break;
                        case InternalStatusGroup.ObdLvcanInfo:
                            AddIfNotExists(statuses.ExternalIoInfo, nameText, status.Value);
                            break;
                        // Internal and Maintanence statuses are dropped from the output; an
                        // unrecognised group throws and ends up as a failed result.
                        case InternalStatusGroup.Internal:
                            break;
                        case InternalStatusGroup.Maintanence:
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }

                // Each group is a one-entry dictionary keyed by an untranslated caption, and the
                // order of these Add calls is the order of the groups in GnssInfo and GsmInfo.
                statuses.GnssInfo.Add(GenerateGroup("Gnss status", gnssStatusItems));
                statuses.GnssInfo.Add(GenerateGroup("Satellites visible", satellitesVisible));
                statuses.GnssInfo.Add(GenerateGroup("Satellites in use", satellitesInUse));
                statuses.GnssInfo.Add(GenerateGroup("Location", locationItems));
                statuses.GsmInfo.Add(GenerateGroup("GSM status", gsmStatusItems));
                statuses.GsmInfo.Add(GenerateGroup("GPRS traffic", gprsTrafficItems));
                statuses.GsmInfo.Add(GenerateGroup("Records", recordsItems));
                statuses.GsmInfo.Add(GenerateGroup("SMS count", smsCountItems));

                // Each socket contributes its label/value pair, preceded by a "Type" entry when
                // its type is visible. With two visible sockets the list reads Type, socket 1,
                // Type, socket 2, which a list allows but a dictionary would not.
                var socketGroup = new List<KeyValuePair<string, object>>();
                foreach (var socket in _sockets)
                {
                    if (socket.TypeVisibility == System.Windows.Visibility.Visible)
                    {
                        socketGroup.Add(new KeyValuePair<string, object>("Type", socket.Type));
                    }
                    socketGroup.Add(new KeyValuePair<string, object>(socket.SocketLabel, socket.Socket));
                }
                statuses.GsmInfo.Add(GenerateGroup("Sockets", socketGroup));

                // IO item statuses go into IoInfo and OBD/LVCAN statuses into ExternalIoInfo, untranslated
                // and as strings, so a name repeated within one of them throws.
                foreach (var internalStatus in _ioItemStatuses)
                    statuses.IoInfo.Add(internalStatus.Name, internalStatus.Value.ToString());

                foreach (var internalStatus in _obdLvcanStatuses)
                    statuses.ExternalIoInfo.Add(internalStatus.Name, internalStatus.Value.ToString());

                return Result.Ok(statuses);
            }
            catch (Exception e)
            {
                Log.ErrorFormat("Failed to map statuses. Error: {0}", e);
                return Result.Fail<Statuses>(e.ToString());
            }
        }

        /// <summary>
        /// Wraps the collection under the caption without copying it, so the group holds the same
        /// dictionary instance.
        /// </summary>
        private static Dictionary<string, Dictionary<string, object>> GenerateGroup(string name, Dictionary<string, object> items)
        {
            return new Dictionary<string, Dictionary<string, object>>
            {
                { name, items }
            };
        }

        /// <summary>
        /// Keeps the first value for a key and silently ignores later ones, where Dictionary.Add
        /// would throw.
        /// </summary>
        private void AddIfNotExists(Dictionary<string, object> dictionary, string key, object value)
        {
            if (dictionary.ContainsKey(key))
            {
                return;
            }

            dictionary.Add(key, value);
        }

        /// <summary>
        /// List counterpart of the overload above; repeated item keys survive because the items
        /// stay a list.
        /// </summary>
        private static Dictionary<string, List<KeyValuePair<string, object>>> GenerateGroup(string name, List<KeyValuePair<string, object>> items)
        {
            return new Dictionary<string, List<KeyValuePair<string, object>>>
            {
                { name, items }
            };
        }

        /// <summary>
        /// Example trace: key 544 matches StorageConverter and yields its result; 546 is not a
        /// single-value key but is in DuplicateValues, so it passes through raw; 260 belongs only
        /// to a multi-value converter and is skipped here. In the second loop TotalTrafficConverter
        /// then gets 544 and 545, TotalUIntConverter gets 547 and 546, and TotalGpsConverter gets
        /// 260.
        /// </summary>
        private IEnumerable<InternalStatus> ConvertStatusValues()
        {
            var valueConverterKeys = ValueConverters.SelectMany(x => x.Keys).ToArray();
            var multiValueConverterKeys = MultiValueConverters.SelectMany(x => x.Keys).ToArray();

            foreach (var internalStatusPair in _internalStatuses)
            {
                if (valueConverterKeys.Contains(internalStatusPair.Key))
                {
                    // The converter is called with null target type, parameter and culture. A
                    // result that is not an InternalStatus is dropped.
                    if (ValueConverters.First(x => x.Keys.Contains(internalStatusPair.Key)).Converter.Convert(internalStatusPair.Value, null, null, null) is InternalStatus status)
                    {
                        // The name and group are copied from the source, so a converted status
                        // still lands in its original group under its original name.
                        status.Name = internalStatusPair.Value.Name;
                        status.Group = internalStatusPair.Value.Group;
                        yield return status;
                    }
                }
                else if (DuplicateValues.Contains(internalStatusPair.Key))
                {
                    yield return internalStatusPair.Value;
                }
                else if (!multiValueConverterKeys.Contains(internalStatusPair.Key))
                    yield return internalStatusPair.Value;
            }

            // Runs after all single statuses have been yielded, so combined results come last, in
            // MultiValueConverters order.
            foreach (var multiValueConverter in MultiValueConverters)
            {
                object[] values = new object[multiValueConverter.Keys.Length];
                for (int i = 0; i < multiValueConverter.Keys.Length; i++)
                {
                    // FirstOrDefault on a KeyValuePair returns a default pair when the key is
                    // absent, so that slot gets null and the converter receives it.
                    var valueByKey = _internalStatuses.FirstOrDefault(x => x.Key == multiValueConverter.Keys[i]);
                    values[i] = valueByKey.Value;
                }

                if (multiValueConverter.Converter.Convert(values, null, null, null) is InternalStatus status)
                {
                    // The name is whatever the converter set; only the group is copied, taken from
                    // the status of the first key.
                    status.Group = ((InternalStatus)values[0]).Group;
                    yield return status;
                }
            }
        }
    }

    /// <summary>
    /// Pairs one IValueConverter with the status keys it handles, and the keys are given as params.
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
    /// Pairs one IMultiValueConverter with its input keys, whose params order is the order of
    /// values it receives.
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
