namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Commands
{
    /// <summary>
    /// The licence install that may restart the appliance (no new licence data): what the
    /// licensing screen hands to UpdateLicense once the user agrees to a restart.
    /// </summary>
    public class AdminRestartApplianceCommand : AdminInstallLicenseCommand
    {
        public AdminRestartApplianceCommand()
            : base(null, false, true) { }
    }
}
