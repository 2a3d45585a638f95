/*
 * Areas a status is grouped under, such as device info, GNSS, GSM, records, I/O and maintenance.
 */
namespace NORBETRA.Configurator.DeviceInternalStatuses
{
    public enum InternalStatusGroup
    {
        DeviceInfo,
        GnssStatus,
        SatellitesVisible,
        SatellitesInUse,
        Location,
        GsmStatus,
        GprsTraffic,
        Records,
        SmsCount,
        IoInfo,
        ObdLvcanInfo,
        Internal,
        Maintanence
    }
}
