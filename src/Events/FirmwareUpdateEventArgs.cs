using System;

namespace NORBETRA.Configurator.Events
{
    public delegate void FirmwareUpdateEventHandler(object sender, FirmwareUpdateEventArgs e);

    /// <summary>
    /// Asks for the firmware screen with the firmware file the user chose.
    /// </summary>
    public class FirmwareUpdateEventArgs : EventArgs
    {
        public FirmwareUpdateEventArgs(string firmwareFilePath)
        {
            FirmwareFilePath = firmwareFilePath;
        }

        public string FirmwareFilePath { get; }
    }
}
