using System.Collections.Generic;
using System.Collections.ObjectModel;
using UI.Core.Interfaces;

namespace NORBETRA.Configurator.IO
{
    public class IoModel : ConfigurableModelAbstract
    {
        private List<ushort> _canProgramNumbers = new List<ushort>();
        private ushort _selectedProgramNumber;
        private ObservableCollection<IoTrackItem> _ioTrackItems = new ObservableCollection<IoTrackItem>();

        /// <summary>The CAN program numbers the device offered on the last scan.</summary>
        public List<ushort> CanProgramNumbers
        {
            get { return _canProgramNumbers; }
            set { SetProperty(ref _canProgramNumbers, value); }
        }

        public ushort SelectedProgramNumber
        {
            get { return _selectedProgramNumber; }
            set { SetProperty(ref _selectedProgramNumber, value); }
        }

        public ObservableCollection<IoTrackItem> IoTrackItems
        {
            get { return _ioTrackItems; }
            set { SetProperty(ref _ioTrackItems, value); }
        }

        public string WikiUrl { get; set; }
    }
}
