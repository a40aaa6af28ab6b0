/*
 * Three sync choices; NoSync is value 0, so a default SyncMode is NoSync.
 */
namespace SELLELIN.AppliancePluginLibrary.AdminComponents.ClockSyncSettings
{

    public enum SyncMode
    {
        NoSync,
        EnterpriseSync,
        DeviceSync
    }

}
