/*
 * Holds the CAN adapter's name, id, program number and software version as four separate statuses,
 * plus the list of I/O elements the adapter reads, each set through the base SetProperty so a view
 * can bind to each one by itself.
 */
using System.Collections.Generic;
using Jalterex.WPF.Base;

namespace NORBETRA.Configurator.DeviceInternalStatuses.TabControl.CanStatuses
{
    /// <summary>
    /// Backs the CAN tab: the CAN adapter's statuses and the I/O elements it reads.
    /// </summary>
    public class CanStatusesViewModel : ViewModel
    {
        private InternalStatus _adapterName;
        private InternalStatus _adapterId;
        private InternalStatus _programNumber;
        private InternalStatus _softwareVersion;
        private ICollection<InternalStatus> _ioItemExternalStatuses;

        public InternalStatus AdapterName { get => _adapterName; set => SetProperty(ref _adapterName, value); }

        public InternalStatus AdapterId { get => _adapterId; set => SetProperty(ref _adapterId, value); }

        public InternalStatus ProgramNumber { get => _programNumber; set => SetProperty(ref _programNumber, value); }

        public InternalStatus SoftwareVersion { get => _softwareVersion; set => SetProperty(ref _softwareVersion, value); }

        /// <summary>
        /// Only assigning a whole new collection goes through SetProperty; adding to or removing
        /// from the current collection calls no setter here.
        /// </summary>
        public ICollection<InternalStatus> IoItemExternalStatuses { get => _ioItemExternalStatuses; set => SetProperty(ref _ioItemExternalStatuses, value); }
    }
}
