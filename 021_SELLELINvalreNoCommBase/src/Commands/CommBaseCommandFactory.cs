/*
 * Turns XML elements into command and response objects by reading their Type attribute and calling
 * the matching class's XML constructor. Each case string must equal the value that class's Export
 * writes, or a round trip will not find the class; ChangePasswordCommand, CompositeCommand,
 * GetSecurityDBCommand and UnlockCommand all follow this rule. Container types receive the whole
 * factory set, so their children can be rebuilt by any factory in it. Create and edit commands for
 * devices, structure definitions and tags receive the stored config object factory. Names this
 * factory does not know give null.
 */
using System;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.Security;
using SELLELIN.valreNo.CommBase.Commands;
using SELLELIN.valreNo.CommBase.Commands.Files;
using SELLELIN.valreNo.CommBase.DeviceModel;
using SELLELIN.valreNo.CommBase.Commands.System;

namespace SELLELIN.valreNo.CommBase.Commands
{
    public class CommBaseCommandFactory : ICommandFactory
    {
        /// <summary>
        /// Set once by the constructor and handed unchanged to the create and edit commands for
        /// device instances, structure definitions and tag instances. Those are the only places
        /// this class uses it.
        /// </summary>
        private IDeviceConfigObjectFactory configObjectFactory;

        public CommBaseCommandFactory(IDeviceConfigObjectFactory factory)
        {
            configObjectFactory = factory;
        }

        #region ICommandFactory Members

        /// <summary>
        /// Virtual, so a derived factory can accept more type names and call this method for the
        /// rest.
        /// </summary>
        public virtual Command CreateCommand(IXmlElement elem, CommandFactorySet factories)
        {
            // The attribute value alone selects the class; the constructor of that class reads the
            // rest of the element.
            string typeStr = elem.GetAttribute("Type");

            // A switch on a string compares exactly and case-sensitively, so changepasswordcommand
            // would not match ChangePasswordCommand and would fall to the default. The order of
            // the cases does not affect matching, and the compiler rejects a repeated label, so
            // each name maps to exactly one class.
            switch (typeStr)
            {
                // Most cases pass only the element; the new object reads its own attributes and
                // children from it.
                case "AcceptLicensesCommand":
                    return new AcceptLicensesCommand(elem);
                case "AbortCommand":
                    return new AbortCommand(elem);
                case "AddPermissionCommand":
                    return new AddPermissionCommand(elem);
                case "AddRoleCommand":
                    return new AddRoleCommand(elem);
                case "CBEnumCommand":
                    return new CBEnumCommand(elem);
                case "ChangeApplianceNameCommand":
                    return new ChangeApplianceNameCommand(elem);
                // ChangePasswordCommand reads the Username and NewPassword attributes here, the
                // same ones its Export writes.
                case "ChangePasswordCommand":
                    return new ChangePasswordCommand(elem);
                case "ClearEventCommand":
                    return new ClearEventCommand(elem);
                // CompositeCommand receives the set rather than this factory. Its Command children
                // may therefore be of any type known to any factory in the set, including further
                // composites.
                case "CompositeCommand":
                    return new CompositeCommand(factories, elem);
                case "ConfigureNetworkSettingsCommand":
                    return new ConfigureNetworkSettingsCommand(elem);
                case "CopyFileCommand":
                    return new CopyFileCommand(elem);
                case "CreateBackupCommand":
                    return new CreateBackupCommand(elem);
                case "CreateLicenseBundleCommand":
                    return new CreateLicenseBundleCommand(elem);
                case "CreateFTPProfileCommand":
                    return new CreateFTPProfileCommand(elem);
                case "CreateRoleCommand":
                    return new CreateRoleCommand(elem);
                case "CreateSMTPProfileCommand":
                    return new CreateSMTPProfileCommand(elem);
                case "CreateUserCommand":
                    return new CreateUserCommand(elem);
                case "DeleteFileCommand":
                    return new DeleteFileCommand(elem);
                case "DeleteFTPProfileCommand":
                    return new DeleteFTPProfileCommand(elem);
				case "DeleteRoleCommand":
					return new DeleteRoleCommand(elem);
                case "DeleteSMTPProfileCommand":
                    return new DeleteSMTPProfileCommand(elem);
                case "DeleteUserCommand":
                    return new DeleteUserCommand(elem);
                case "DiagnosticCommand":
                    return new DiagnosticCommand(elem);
                case "DownloadFileCommand":
                    return new DownloadFileCommand(elem);
                case "DownloadPluginFileCommand":
                    return new DownloadPluginFileCommand(elem);
                case "DownloadAppMgrFileCommand":
                    return new DownloadAppMgrFileCommand(elem);
                case "EditFTPProfileCommand":
                    return new EditFTPProfileCommand(elem);
                case "EditGeneralInfoCommand":
                    return new EditGeneralInfoCommand(elem);
                case "EditLogSettingsCommand":
                    return new EditLogSettingsCommand(elem);
                // GetConfigCommand sits among the Edit cases, but like every case it is found by
                // its exact name, so its position changes nothing.
                case "GetConfigCommand":
                    return new GetConfigCommand(elem);
                case "EditRouteCommand":
                    return new EditRouteCommand(elem);
                case "EditSMTPProfileCommand":
                    return new EditSMTPProfileCommand(elem);
                case "EditTimeSettingsCommand":
                    return new EditTimeSettingsCommand(elem);
                // EnumCommand and CBEnumCommand are separate names, and each maps only to its own
                // class.
                case "EnumCommand":
                    return new EnumCommand(elem);
                case "ExecuteFWUpdateCommand":
                    return new ExecuteFWUpdateCommand(elem);
                case "ExecuteSupportBundleCommand":
                    return new ExecuteSupportBundleCommand(elem);
                case "GetApplianceTypeCommand":
                    return new GetApplianceTypeCommand(elem);
                case "GetDeviceIDCommand":
                    return new GetDeviceIDCommand(elem);
                case "GetGenericDeviceIDCommand":
                    return new GetGenericDeviceIDCommand(elem);
                case "GetLicenseInfoCommand":
                    return new GetLicenseInfoCommand(elem);
                case "GetLicenseRecordCommand":
                    return new GetLicenseRecordCommand(elem);
                case "GetModeCommand":
                    return new GetModeCommand(elem);
                case "GetModuleStatusCommand":
                    return new GetModuleStatusCommand(elem);
                case "GetNetworkDiagnosticsCommand":
                    return new GetNetworkDiagnosticsCommand(elem);
                case "GetNetworkRoutesCommand":
                    return new GetNetworkRoutesCommand(elem);
                case "GetNetworkSettingsCommand":
                    return new GetNetworkSettingsCommand(elem);
                case "GetPluginInfoCommand":
                    return new GetPluginInfoCommand(elem);
                case "GetApplianceManagerInfoCommand":
                    return new GetApplianceManagerInfoCommand(elem);
                // GetSecurityDBCommand carries no fields beyond the base element, so only its type
                // name matters here.
                case "GetSecurityDBCommand":
                    return new GetSecurityDBCommand(elem);
                case "GetSupportFilesCommand":
                    return new GetSupportFilesCommand(elem);
                case "GetSystemLimitsCommand":
                    return new GetSystemLimitsCommand(elem);
                case "InstallLicenseCommand":
                    return new InstallLicenseCommand(elem);
                case "ListEventsCommand":
                    return new ListEventsCommand(elem);
                case "ListFilesCommand":
                    return new ListFilesCommand(elem);
                case "ListLocksCommand":
                    return new ListLocksCommand(elem);
                case "ListRestorePointsCommand":
                    return new ListRestorePointsCommand(elem);
                case "ListTimeZonesCommand":
                    return new ListTimeZonesCommand(elem);
                case "LockCommand":
                    return new LockCommand(elem);
                case "LoginCommand":
                    return new LoginCommand(elem);
                case "LogMessageCommand":
                    return new LogMessageCommand(elem);
				// Event type names are resolved through this same command path, so they must not
				// clash with any command name.
				case "NeedsAttentionEvent":
					return new NeedsAttentionEvent(elem);
				case "ReadEventLogCommand":
					return new ReadEventLogCommand(elem);
                case "ReconfigureCommand":
                    return new ReconfigureCommand(elem);
                case "RedoCommand":
                    return new RedoCommand(elem);
                case "RemovePermissionCommand":
                    return new RemovePermissionCommand(elem);
                case "RemoveRoleCommand":
                    return new RemoveRoleCommand(elem);
                case "ResolveReferencesCommand":
                    return new ResolveReferencesCommand(elem);
                case "RestoreBackupCommand":
                    return new RestoreBackupCommand(elem);
                case "RestoreSystemCommand":
                    return new RestoreSystemCommand(elem);
                case "RTDiagnosticEvent":
                    return new RTDiagnosticEvent(elem);
                case "RTLicenseExpiredEvent":
                    return new RTLicenseExpiredEvent(elem);
                case "SetModeCommand":
                    return new SetModeCommand(elem);
                case "SetTimeCommand":
                    return new SetTimeCommand(elem);
                case "SetTimeSyncCommand":
                    return new SetTimeSyncCommand(elem);
				case "ShutdownCommand":
					return new ShutdownCommand(elem);
                case "TimeSettingsRenameCommand":
                    return new TimeSettingsRenameCommand(elem);
                case "UndoCommand":
                    return new UndoCommand(elem);
                // UnlockCommand rebuilds its locks from the Lock child elements of this element.
                case "UnlockCommand":
                    return new UnlockCommand(elem);
                case "UploadFileCommand":
                    return new UploadFileCommand(elem);
                case "ValidateConnectionSettingsCommand":
                    return new ValidateConnectionSettingsCommand(elem);

                // Create and edit commands for device instances also get the config object
                // factory; the delete command needs only the element.
                case "CreateDevInstCommand":
                    return new CreateDevInstCommand(configObjectFactory, elem);
                case "EditDevInstCommand":
                    return new EditDevInstCommand(configObjectFactory, elem);
                // CompositeEditCommand, like CompositeCommand, receives the factory set rather
                // than the config object factory.
                case "CompositeEditCommand":
                    return new CompositeEditCommand(factories, elem);
                case "DeleteDevInstCommand":
                    return new DeleteDevInstCommand(elem);

                // Structure definitions follow the same split: create and edit get the config
                // object factory, while delete gets only the element.
                case "CreateStructDefCommand":
                    return new CreateStructDefCommand(configObjectFactory, elem);
                case "EditStructDefCommand":
                    return new EditStructDefCommand(configObjectFactory, elem);
                case "DeleteStructDefCommand":
                    return new DeleteStructDefCommand(elem);
                // Tag instances use the same split as structure definitions.
                case "CreateTagInstCommand":
                    return new CreateTagInstCommand(configObjectFactory, elem);
                case "EditTagInstCommand":
                    return new EditTagInstCommand(configObjectFactory, elem);
                case "DeleteTagInstCommand":
                    return new DeleteTagInstCommand(elem);
                // Static data import and export are built from the element alone.
                case "ImportStaticDataCommand":
                    return new ImportStaticDataCommand(elem);
                case "ExportStaticDataCommand":
                    return new ExportStaticDataCommand(elem);
                // An unlisted Type reaches this label. A null switch value matches no case label,
                // so it lands here as well.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Does for responses what CreateCommand does for commands: the Type attribute picks the
        /// class, and the element is passed to that class's constructor. Unlike CreateCommand, this
        /// method is not virtual.
        /// </summary>
        public CommandResponse CreateCommandResponse(IXmlElement elem, CommandFactorySet factories)
        {
            string typeStr = elem.GetAttribute("Type");

            switch (typeStr)
            {
                // There is no default label in this switch; any unmatched name leaves the switch
                // and reaches the null return below.
                case "CBEnumResponse":
                    return new CBEnumResponse(elem);
                // The plain CommandResponse type name builds an instance of the base response
                // class itself.
                case "CommandResponse":
                    return new CommandResponse(elem);
                // Composite responses get the factory set, so their nested responses can be built
                // by any factory in it.
                case "CompositeCommandResponse":
                    return new CompositeCommandResponse(factories, elem);
                case "DownloadFileResponse":
                    return new DownloadFileResponse(elem);
                case "ExportStaticDataResponse":
                    return new ExportStaticDataResponse(elem);
                case "FileCreatedResponse":
                    return new FileCreatedResponse(elem);
                case "GetApplianceTypeResponse":
                    return new GetApplianceTypeResponse(elem);
                case "GetDeviceIDResponse":
                    return new GetDeviceIDResponse(elem);
                case "GetLicenseRecordResponse":
                    return new GetLicenseRecordResponse(elem);
                case "GetModeResponse":
                    return new GetModeResponse(elem);
                case "GetModuleStatusResponse":
                    return new GetModuleStatusResponse(elem);
                case "GetNetworkRoutesResponse":
                    return new GetNetworkRoutesResponse(elem);
                case "GetNetworkSettingsResponse":
                    return new GetNetworkSettingsResponse(elem);
                case "GetPluginInfoResponse":
                    return new GetPluginInfoResponse(elem);         
                case "GetApplianceManagerInfoResponse":
                    return new GetApplianceManagerInfoResponse(elem);    
                case "GetSecurityDBResponse":
                    return new GetSecurityDBResponse(elem);
                case "GetSystemLimitsResponse":
                    return new GetSystemLimitsResponse(elem);
                case "IntListResponse":
                    return new IntListResponse(elem);
                case "LicenseInfoResponse":
                    return new LicenseInfoResponse(elem);
                case "ListEventsResponse":
                    return new ListEventsResponse(elem);
                case "ListFilesResponse":
                    return new ListFilesResponse(elem);
                case "ListLocksResponse":
                    return new ListLocksResponse(elem);
                case "ListRestorePointsResponse":
                    return new ListRestorePointsResponse(elem);
                case "ListTimeZonesResponse":
                    return new ListTimeZonesResponse(elem);
                case "LockFailedResponse":
                    return new LockFailedResponse(elem);
                case "LoginResponse":
                    return new LoginResponse(elem);
                case "NetworkDiagnosticsResponse":
                    return new NetworkDiagnosticsResponse(elem);
                case "ReadEventLogResponse":
                    return new ReadEventLogResponse(elem);
                case "StringListResponse":
                    return new StringListResponse(elem);
                // Unsolicited responses also receive the factory set.
                case "UnsolicitedCommandResponse":
                    return new UnsolicitedCommandResponse(factories, elem);
            }
            // Null tells the caller that this factory does not know the response type.
            return null;
        }
        #endregion
    }
}
