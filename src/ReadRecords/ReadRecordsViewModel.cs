using Jalterex.WPF.Base;
using UI.Core;
using UI.Core.Communication.Events;

namespace NORBETRA.Configurator.ReadRecords
{
    /// <summary>
    /// The read-records screen: shows how far the device's records have been read into the file.
    /// </summary>
    [DynamicContent(typeof(ReadRecordsView))]
    public class ReadRecordsViewModel : ViewModel
    {
        private ReadRecordsState _state;
        private int _recordsRead;
        private string _error;

        public ReadRecordsState State
        {
            get => _state;
            set => SetProperty(ref _state, value);
        }

        public int RecordsRead
        {
            get => _recordsRead;
            set => SetProperty(ref _recordsRead, value);
        }

        public string Error
        {
            get => _error;
            set => SetProperty(ref _error, value);
        }

        /// <summary>
        /// Takes one progress report of the device link: its state, the records read so far and
        /// the error of a failed read.
        /// </summary>
        public void UpdateStatus(ReadRecordsState state, int recordsRead, string error)
        {
            State = state;
            RecordsRead = recordsRead;
            Error = error;
        }
    }
}
