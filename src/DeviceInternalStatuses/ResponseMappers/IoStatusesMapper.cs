/*
 * Sorts the reply values for configured IO items into the result lists of a MappedIoStatuses.
 * These lists hold level sensors, TST100 lock and battery values, external FMS, tachograph and
 * other external statuses, and plain IO item statuses. Each item of each IoConfiguration is
 * matched to a reply value by its own IoId, or by the parameter id of its priority UI control, and
 * items with no reply value are skipped. The internal status dictionary built from the same reply
 * is used only to keep an IO item out of the IO list when an internal status already has its name.
 */
using Configuration.Generator.Shared.XmlModels;
using Jalterex.Wpf.Localization;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Conventions;
using NORBETRA.Configurator.DeviceInternalStatuses.ResponseMappers.Interfaces;
using NORBETRA.Configurator.DeviceInternalStatuses.ResponseMappers.Results;
using SerialPortWrapper;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace NORBETRA.Configurator.DeviceInternalStatuses.ResponseMappers
{
    public class IoStatusesMapper : IIoStatusesMapper
    {

        /// <summary>
        /// Items with these IoIds also get an LlsSensor entry, and they still go on to the status
        /// lists below.
        /// </summary>
        private static readonly IReadOnlyCollection<int> LlsSensorsIdList = new List<int>() { 50180, 50290, 50410, 50420, 50430, 50440, 50450 };
        /// <summary>
        /// Items with these IoIds are skipped entirely, before any reply lookup.
        /// </summary>
        private static readonly IReadOnlyCollection<int> Norbetra640CanIdsList = new List<int>() { 75000, 75010, 75020, 75030, 75040, 75050, 75060, 75070, 75080, 75090 };

        public MappedIoStatuses Map(List<ResponseValue> response, IEnumerable<IoConfiguration> ioConfigurations, Dictionary<uint, InternalStatus> internalStatuses, bool tst100LockFunctionality)
        {
            MappedIoStatuses mappedIoStatuses = new MappedIoStatuses();
            foreach (IoConfiguration configuration in ioConfigurations)
            {
                foreach (IoItem ioItem in configuration.IoItems)
                {
                    if (Norbetra640CanIdsList.Contains(ioItem.IoId))
                        continue;

                    // When a priority UI control is set, its ParameterId replaces IoId as the
                    // reply key. If several reply values share that key, the first one is used.
                    ResponseValue val = ioItem.PriorityUiControl == null ?
                        response.FirstOrDefault(x => ioItem.IoId == (uint)x.Key) :
                        response.FirstOrDefault(x => ioItem.PriorityUiControl.ParameterId == (uint)x.Key);

                    // A null Value means no reply value matched this item.
                    if (val.Value == null)
                        continue;

                    if (LlsSensorsIdList.Contains(ioItem.IoId))
                    {
                        mappedIoStatuses.LlsSensorsStatuses.Add(new LlsSensor(ioItem.IoId, ioItem.IoId.ToString(CultureInfo.InvariantCulture).Translate().ToString()));
                    }

                    if (tst100LockFunctionality)
                    {
                        // Lock and battery entries are looked up in the lists the new
                        // MappedIoStatuses already holds. A matched item is consumed here: a value
                        // that doesn't parse as an int is dropped, and in neither case does the
                        // item fall through to the IO lists.
                        LockInternalStatuses tst100ConcreteStatus = mappedIoStatuses.Tst100LockStatuses.FirstOrDefault(x => x.LockStatusId == ioItem.IoId);
                        if (tst100ConcreteStatus != null)
                        {
                            if (!int.TryParse(((StatusData)val.Value).ConvertedValue.ToString(), out int valueResult))
                            {
                                continue;
                            }
                            tst100ConcreteStatus.LockStatusValue = valueResult;
                            continue;
                        }

                        tst100ConcreteStatus = mappedIoStatuses.Tst100LockStatuses.FirstOrDefault(x => x.BatteryLevelStatusId == ioItem.IoId);
                        if (tst100ConcreteStatus != null)
                        {
                            if (!int.TryParse(((StatusData)val.Value).ConvertedValue.ToString(), out int batteryLevelResult))
                            {
                                continue;
                            }
                            tst100ConcreteStatus.BatteryLevelStatusValue = batteryLevelResult;
                            continue;
                        }
                    }

                    if (configuration.ExternalData)
                    {
                        // The display name is the translation of the IoId text, or the configured
                        // name when translation returns null. The value text is ConvertedValue, a
                        // space, then Units, for example "12 V".
                        InternalStatus externalStatus = new InternalStatus(ioItem.IoId.ToString(CultureInfo.InvariantCulture).Translate()?.ToString() ?? ioItem.Name,
                                                                             $"{((StatusData)val.Value).ConvertedValue} {ioItem.Units}",
                                                                              InternalStatusGroup.IoInfo);

                        if (!String.IsNullOrEmpty(configuration.CommandMask))
                        {
                            // CommandMask is parsed as hexadecimal and read as flags, so one
                            // status can go into both the FMS and tachograph lists, or into
                            // neither if neither flag is set. Text that isn't hexadecimal makes
                            // Convert.ToInt64 throw.
                            ExtendedStatusDataGroups group = (ExtendedStatusDataGroups)Convert.ToInt64(configuration.CommandMask, 16);

                            if (group.HasFlag(ExtendedStatusDataGroups.FmsIo))
                            {
                                mappedIoStatuses.FmsIoStatuses.Add(externalStatus);
                            }

                            if (group.HasFlag(ExtendedStatusDataGroups.TachographIo))
                            {
                                mappedIoStatuses.TachographIoStatuses.Add(externalStatus);
                            }
                        }
                        else
                        {
                            mappedIoStatuses.IoExternalStatuses.Add(externalStatus);
                        }
                    }
                    else
                    {
                        // The match is ordinal and runs against the template names of all internal
                        // statuses, whether or not the reply filled them.
                        if (internalStatuses.FirstOrDefault(x => String.Equals(x.Value.Name, ioItem.Name, StringComparison.Ordinal)).Value == null)
                        {
                            mappedIoStatuses.IoItemStatuses.Add(new InternalStatus(ioItem.IoId.ToString(CultureInfo.InvariantCulture).Translate()?.ToString() ?? ioItem.Name,
                                                                                   $"{((StatusData)val.Value).ConvertedValue} {ioItem.Units}",
                                                                                   InternalStatusGroup.IoInfo));
                        }
                    }
                }
            }

            return mappedIoStatuses;
        }
    }
}
