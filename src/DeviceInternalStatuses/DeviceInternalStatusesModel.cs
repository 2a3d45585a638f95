/*
 * Holds a device's internal statuses keyed by uint, together with an IoStatusesType value, and
 * exposes each as a property whose setter goes through SetProperty from ModelAbstract.
 */
using System.Collections.Generic;
using UI.Core.Interfaces;

namespace NORBETRA.Configurator.DeviceInternalStatuses
{
    public class DeviceInternalStatusesModel : ModelAbstract
    {
        private IoStatusesType _ioStatusesType;
        private Dictionary<uint, InternalStatus> _internalStatuses;
        public IoStatusesType IoStatusesType
        {
            get => _ioStatusesType;
            set => SetProperty(ref _ioStatusesType, value);
        }

        /// <summary>
        /// IoStatusesTypeValidator.Validate indexes a dictionary of this type directly, so every
        /// key it reads must be present.
        /// </summary>
        public Dictionary<uint, InternalStatus> InternalStatuses
        {
            get => _internalStatuses;
            set => SetProperty(ref _internalStatuses, value);
        }
    }
}
