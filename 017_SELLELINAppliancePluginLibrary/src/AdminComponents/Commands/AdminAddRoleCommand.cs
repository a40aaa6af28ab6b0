/*
 * Handles an add-role command on the admin side. When the configuration is an IUIConfig with an
 * appliance attached, it raises that appliance's role-added event with the command's user and role
 * names. It reports success in every case.
 */
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase;
using SELLELIN.valreNo.CommBase.Security;
using MvvmPearls;
using SELLELIN.AppliancePluginLibrary.Logging;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Commands
{
   public class AdminAddRoleCommand : AddRoleCommand
   {
      public AdminAddRoleCommand(string username, string rolename) : base(username, rolename) {}

      public AdminAddRoleCommand(IXmlElement elem) : base(elem) {}

      public override CommandResponse Execute(string username, ConfigBase cfg)
      {
         var uiConfigBase = cfg as IUIConfig;

         if (uiConfigBase != null)
         {
            if (uiConfigBase.Appliance != null)
            {
               uiConfigBase.Appliance.RaiseRoleAdded(Username, Rolename);
            }
         }
         
         return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
      }
   }
}
