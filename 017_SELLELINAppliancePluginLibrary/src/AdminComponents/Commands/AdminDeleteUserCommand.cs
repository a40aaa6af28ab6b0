using SELLELIN.valreNo.CommBase;
using SELLELIN.AppliancePluginLibrary.Appliance;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Commands
{
    /// <summary>
    /// Client-side form of the user deletion command: running it only notifies the local appliance
    /// object that the user was deleted.
    /// </summary>
    public class AdminDeleteUserCommand : DeleteUserCommand
    {
        public AdminDeleteUserCommand(string username) : base(username)
        {
        }
        public AdminDeleteUserCommand(Tools.IXmlElement elem) : base(elem)
        {
        }
        #region Command Overrides
        public override SELLELIN.valreNo.CommBase.CommandResponse Execute(string username, ConfigBase cfg)
        {
            // When the config is not an IUIConfig or has no appliance, nothing is raised, but the
            // command still reports Success.
            IUIConfig uiCfg = cfg as IUIConfig;
            if ((uiCfg != null) && (uiCfg.Appliance != null))
                uiCfg.Appliance.RaiseUserDeleted(Username);

            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        #endregion
    }
}
