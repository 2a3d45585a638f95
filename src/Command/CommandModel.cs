using Jalterex.WPF.Base;

namespace NORBETRA.Configurator.Command
{
    /// <summary>
    /// Which command groups the command bar shows: device commands only with a device connected,
    /// file commands with any configuration open.
    /// </summary>
    public class CommandModel : Model
    {
        private bool _showDeviceCommands;
        private bool _showFileCommands;

        public bool ShowDeviceCommands
        {
            get => _showDeviceCommands;
            set => SetProperty(ref _showDeviceCommands, value);
        }

        public bool ShowFileCommands
        {
            get => _showFileCommands;
            set => SetProperty(ref _showFileCommands, value);
        }
    }
}
