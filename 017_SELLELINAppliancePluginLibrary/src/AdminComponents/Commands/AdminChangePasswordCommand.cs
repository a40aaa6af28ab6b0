/*
 * Command that builds from a username and password or from an XML element through its base class,
 * and whose Execute reports success for its command id without using the given username or
 * configuration.
 */
namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Commands
{
    using SELLELIN.Tools;
    using SELLELIN.valreNo.CommBase;

    public class AdminChangePasswordCommand : ChangePasswordCommand
    {
        public AdminChangePasswordCommand(string username, string password)
            : base(username, password)
        {
        }

        public AdminChangePasswordCommand(IXmlElement elem)
            : base(elem)
        { }

        public override CommandResponse Execute(string username, ConfigBase cfg)
        {
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
