/*
 * Validation targets numbered from 0: Adapter, Trigger, Endpoint, SMTPSettings, FTPSettings.
 */
namespace SELLELIN.valreNo.CommBase
{
    public enum ValidateType
    {
        Adapter = 0,
        Trigger,
        Endpoint,
        SMTPSettings,
        FTPSettings
    }
}
