/*
 * Builds runtime command objects from XML command elements by reading the Type attribute and
 * choosing the matching RT-prefixed subclass. Any type it does not list is handed to the base
 * factory. GetAppliancePlatformCommandFactorySet wraps a single instance of this factory, built
 * with a DeviceConfigObjectFactory, in a CommandFactorySet. CreateCommand receives a factory set
 * and forwards it unchanged whenever it defers to the base class.
 */
namespace SELLELIN.valreNo.CommBase.Commands
{
    public class CommBaseRTCommandFactory : CommBaseCommandFactory
    {
        /// <summary>
        /// Returns a set holding exactly one factory, this class, so the appliance platform
        /// resolves commands through these overrides first.
        /// </summary>
        public static CommandFactorySet GetAppliancePlatformCommandFactorySet()
        {
            return new CommandFactorySet(new global::System.Collections.Generic.List<ICommandFactory>()
                {new CommBaseRTCommandFactory(new DeviceClasses.DeviceConfigObjectFactory())});
        }

        public CommBaseRTCommandFactory(DeviceModel.IDeviceConfigObjectFactory factory) : base(factory) { }

        public override Command CreateCommand(SELLELIN.Tools.IXmlElement elem, CommandFactorySet commandFactories)
        {
            // The switch matches the exact, case-sensitive string; for example "LoginCommand"
            // yields an RTLoginCommand, but "logincommand" falls through to the default branch.
            string type = elem.GetAttribute("Type");

            switch (type)
            {
                case "AbortCommand":
                    return new RTAbortCommand(elem);
                case "AddPermissionCommand":
                    return new RTAddPermissionCommand(elem);
                case "AddRoleCommand":
                    return new RTAddRoleCommand(elem);
                case "ChangePasswordCommand":
                    return new RTChangePasswordCommand(elem);
                case "ConfigureNetworkSettingsCommand":
                    return new RTConfigureNetworkSettingsCommand(elem);
                case "CreateRoleCommand":
                    return new RTCreateRoleCommand(elem);
                case "CreateUserCommand":
                    return new RTCreateUserCommand(elem);
                case "DeleteRoleCommand":
                    return new RTDeleteRoleCommand(elem);
                case "DeleteUserCommand":
                    return new RTDeleteUserCommand(elem);
                case "DiagnosticCommand":
                    return new RTDiagnosticCommand(elem);
                case "EditLogSettingsCommand":
                    return new RTEditLogSettingsCommand(elem);
                case "EnumCommand":
                    return new RTEnumCommand(elem);
                case "GetNetworkRoutesCommand":
                    return new RTGetNetworkRoutesCommand(elem);
                case "GetNetworkSettingsCommand":
                    return new RTGetNetworkSettingsCommand(elem);
                case "ListLocksCommand":
                    return new RTListLocksCommand(elem);
                case "LoginCommand":
                    return new RTLoginCommand(elem);
                case "RemovePermissionCommand":
                    return new RTRemovePermissionCommand(elem);
                case "RemoveRoleCommand":
                    return new RTRemoveRoleCommand(elem);
                // Inside this namespace, System names a namespace nested under the enclosing ones,
                // not the framework's System, which is why the list type above is written with
                // global::System.
                case "SetTimeCommand":
                    return new System.RTSetTimeCommand(elem);
                case "SetTimeSyncCommand":
                    return new System.RTSetTimeSyncCommand(elem);

                case "GetLicenseInfoCommand":
                    return new CommBase.Commands.Licensing.RTGetLicenseInfoCommand(elem);

                // Every unlisted type, including a null or missing Type, goes to the base factory
                // together with the factory set.
                default:
                    return base.CreateCommand(elem, commandFactories);
            }
        }
    }
}
