namespace NORBETRA.Configurator.DeviceInternalStatuses.Beacons
{
    /// <summary>
    /// One beacon the device sees: its id as hex text and its signal strength in dBm.
    /// </summary>
    public class Beacon
    {
        public string Id { get; set; }
        public int Rssi { get; set; }
    }
}
