using SELLELIN.valreNo.CommBase.Security;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase;
using SELLELIN.AppliancePluginLibrary.Appliance;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Commands
{
	/// <summary>
	/// Role removal on the admin side only raises the appliance's role-removed notice; it makes no
	/// other change.
	/// </summary>
	public class AdminRemoveRoleCommand : RemoveRoleCommand
	{
		public AdminRemoveRoleCommand(string username, string rolename)
			: base(username, rolename)
		{
		}

		public AdminRemoveRoleCommand(IXmlElement elem)
			: base(elem)
		{
		}

		public override CommandResponse Execute(string username, ConfigBase cfg)
		{
			var uiCfg = cfg as IUIConfig;

			// With a config that is not an IUIConfig, or has no appliance, nothing is raised but
			// Success is still returned.
			if (uiCfg != null && uiCfg.Appliance != null)
			{
				uiCfg.Appliance.RaiseRoleRemoved(Username, Rolename);
			}

			return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
		}
	}
}
