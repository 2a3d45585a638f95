/*
 * Combines five topic mappers into one MappedStatuses for a status reply, handing the same reply
 * list to each. The mappers are resolved from the shared container when a StatusMapper is
 * constructed, so their registrations must exist by then.
 */
using NORBETRA.Configurator.Container;
using NORBETRA.Configurator.DeviceInternalStatuses.ResponseMappers.Interfaces;
using NORBETRA.Configurator.DeviceInternalStatuses.ResponseMappers.Results;
using SerialPortWrapper;
using System.Collections.Generic;
using Unity;
using Configuration.Generator.Shared.XmlModels;
using NORBETRA.Configurator.DeviceInternalStatuses.Beacons;
using NORBETRA.Configurator.DeviceInternalStatuses.Sockets;

namespace NORBETRA.Configurator.DeviceInternalStatuses.ResponseMappers
{
    public class StatusMapper : IStatusMapper
    {
        private readonly IInternalStatusesMapper _internalStatusMapper;
        private readonly IDoutsMapper _doutsMapper;
        private readonly ISocketsMapper _socketsMapper;
        private readonly IBeaconsMapper _beaconsMapper;
        private readonly IIoStatusesMapper _ioStatusMapper;

        public StatusMapper()
        {
            _internalStatusMapper = DependencyFactory.Container.Resolve<IInternalStatusesMapper>();
            _doutsMapper = DependencyFactory.Container.Resolve<IDoutsMapper>();
            _socketsMapper = DependencyFactory.Container.Resolve<ISocketsMapper>();
            _beaconsMapper = DependencyFactory.Container.Resolve<IBeaconsMapper>();
            _ioStatusMapper = DependencyFactory.Container.Resolve<IIoStatusesMapper>();
        }

        /// <summary>
        /// The three flags are passed straight through. dynamicDoutsSupported picks the output
        /// encoding, hardwareInfoContainsH3 suppresses the SD card entry, and
        /// tst100LockFunctionality turns on lock value handling.
        /// </summary>
        public MappedStatuses Map(List<ResponseValue> response, List<IoConfiguration> ioConfigurations, bool dynamicDoutsSupported, bool hardwareInfoContainsH3, bool tst100LockFunctionality)
        {
            MappedStatuses mappedStatuses = new MappedStatuses();
            // Internal statuses are mapped first because the IO mapper takes this dictionary to
            // skip IO items whose names are already internal statuses.
            Dictionary<uint, InternalStatus> internalStatuses = _internalStatusMapper.Map(response, hardwareInfoContainsH3);
            mappedStatuses.InternalStatuses = internalStatuses;
            mappedStatuses.SocketsStatuses = _socketsMapper.Map(response);
            mappedStatuses.BeaconsStatuses = _beaconsMapper.Map(response);
            mappedStatuses.DoutsStatuses = _doutsMapper.Map(response, dynamicDoutsSupported);
            mappedStatuses.IoStatuses = _ioStatusMapper.Map(response, ioConfigurations, internalStatuses, tst100LockFunctionality);
            return mappedStatuses;
        }
    }
}
