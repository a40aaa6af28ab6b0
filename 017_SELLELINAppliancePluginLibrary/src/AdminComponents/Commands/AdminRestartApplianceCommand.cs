using SELLELIN.valreNo.CommBase;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Commands
{
    /// <summary>
    /// The restart the licensing screen sends once the user agrees to restart the appliance after
    /// a licence install (the restart command of ApplianceSystemModel).
    /// </summary>
    public class AdminRestartApplianceCommand : ShutdownCommand
    {
        public AdminRestartApplianceCommand()
            : base(true) { }
    }
}
