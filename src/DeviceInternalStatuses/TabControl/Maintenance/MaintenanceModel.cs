/*
 * Keeps the maintenance tab's bindable state, each stored value set through SetProperty.
 * SelectedSensor is derived, not stored, so both the sensor list and the selected index raise its
 * change notice when they change. LlsMeasurements is get-only, so the calibration table is edited
 * in place rather than replaced.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NORBETRA.Configurator.DeviceInternalStatuses.Douts;
using UI.Core.Interfaces;

namespace NORBETRA.Configurator.DeviceInternalStatuses.TabControl.Maintenance
{
    /// <summary>
    /// State of the maintenance tab: capture folders, outputs, the RS232/RS485 status and the
    /// level sensor calibration table with its fitted coefficients.
    /// </summary>
    public class MaintenanceModel : ModelAbstract
    {
        /// <summary>
        /// Capture folder paths, one each for log, dump and Acc; null until set.
        /// </summary>
        private string _logCaptureDir;
        private string _dumpCaptureDir;
        private string _accCaptureDir;
        private bool _showLogOpen;
        private bool _showDumpOpen;
        private bool _showAccOpen;
        private ICollection<Dout> _douts;
        private InternalStatus _rs232485;
        private ICollection<LlsSensor> _llsSensors;
        /// <summary>
        /// Starts at 0, so SelectedSensor is the first sensor as soon as a non-empty list is set.
        /// </summary>
        private int _selectedSensorIndex;
        /// <summary>
        /// Four coefficients stored on their own; nothing in this class recomputes them when
        /// LlsMeasurements changes.
        /// </summary>
        private double _a0Coefficient;
        private double _a1Coefficient;
        private double _a2Coefficient;
        private double _a3Coefficient;

        public string LogCaptureDir { get => _logCaptureDir; set => SetProperty(ref _logCaptureDir, value); }

        public string DumpCaptureDir { get => _dumpCaptureDir; set => SetProperty(ref _dumpCaptureDir, value); }

        public string AccCaptureDir { get => _accCaptureDir; set => SetProperty(ref _accCaptureDir, value); }

        public bool ShowLogOpen { get => _showLogOpen; set => SetProperty(ref _showLogOpen, value); }

        public bool ShowDumpOpen { get => _showDumpOpen; set => SetProperty(ref _showDumpOpen, value); }

        public bool ShowAccOpen { get => _showAccOpen; set => SetProperty(ref _showAccOpen, value); }

        public ICollection<Dout> Douts { get => _douts; set => SetProperty(ref _douts, value); }

        public InternalStatus Rs232_485 { get => _rs232485; set => SetProperty(ref _rs232485, value); }

        /// <summary>
        /// Created once, so bindings keep the same instance; adding and removing rows is reported
        /// by ObservableCollection itself.
        /// </summary>
        public ObservableCollection<LlsMeasurement> LlsMeasurements { get; } = new ObservableCollection<LlsMeasurement>();

        public ICollection<LlsSensor> LlsSensors
        {
            get => _llsSensors;
            // The callback announces SelectedSensor as well, since that property is computed from
            // this list and has no setter of its own.
            set => SetProperty(ref _llsSensors, value, () => OnPropertyChanged(nameof(SelectedSensor)));
        }

        public int SelectedSensorIndex
        {
            get => _selectedSensorIndex;
            // With two sensors, index 1 picks the second, while index 2 or -1 makes SelectedSensor
            // null, because ElementAtOrDefault returns default out of range instead of throwing.
            set => SetProperty(ref _selectedSensorIndex, value, () => OnPropertyChanged(nameof(SelectedSensor)));
        }

        /// <summary>The sensor at the selected index; null while there is none.</summary>
        public LlsSensor SelectedSensor => LlsSensors?.ElementAtOrDefault(SelectedSensorIndex);

        /// <summary>
        /// A0 to A3 are plain stored values; setting one does not touch the others or the
        /// measurement table.
        /// </summary>
        public double A0Coefficient { get => _a0Coefficient; set => SetProperty(ref _a0Coefficient, value); }

        public double A1Coefficient { get => _a1Coefficient; set => SetProperty(ref _a1Coefficient, value); }

        public double A2Coefficient { get => _a2Coefficient; set => SetProperty(ref _a2Coefficient, value); }

        public double A3Coefficient { get => _a3Coefficient; set => SetProperty(ref _a3Coefficient, value); }
    }
}
