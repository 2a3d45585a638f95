namespace NORBETRA.Configurator.LoadSettings
{
    /// <summary>
    /// How a configuration is loaded when it is opened. The stored default is 2, reading the
    /// parameters from the device.
    /// </summary>
    public enum LoadType
    {
        NotSet = 0,
        LoadDefaults = 1,
        LoadFromDevice = 2,
        LoadFromFile = 3
    }
}
