// Stand-in for UI.Core's conventions: the device and configuration enums the program switches on.
using System;

namespace UI.Core.Conventions
{
    public enum ConfigurationType
    {
        NotSet,
        Online,
        Offline
    }

    /// <summary>Feature bits the device reports in its status protocol (status 0x310).</summary>
    [Flags]
    public enum StatusProtocolFeatures : ulong
    {
        None = 0,
        ExtendedStatusData = 1UL << 0,
        DynamicDouts = 1UL << 1,
        Tst100LockFunctionality = 1UL << 2,
        LvCanObdPresence = 1UL << 3,
        DallasTemperatureSensors = 1UL << 4,
        LogInList = 1UL << 5,
        BleScanEnabled = 1UL << 6,
        IccidBindingSupported = 1UL << 7,
        Mqtt = 1UL << 8,
        RecordsDeleteSupported = 1UL << 9,
        ResetSpecId = 1UL << 10
    }

    /// <summary>Groups of extended status data, as the hex command mask of an I/O page names them.</summary>
    [Flags]
    public enum ExtendedStatusDataGroups : long
    {
        FmsIo = 1,
        TachographIo = 2,
        All = FmsIo | TachographIo
    }

    /// <summary>Hardware features a firmware/hardware pair may have.</summary>
    public enum HwFeatures
    {
        Bluetooth40,
        BleFwUpdate,
        DallasTemperatureSensors,
        HARDWARE_FEATURE_BUTTON_LOG_DETAILED_SCENARIO
    }
}
