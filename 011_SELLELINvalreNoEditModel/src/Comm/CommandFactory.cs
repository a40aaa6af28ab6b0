/*
 * Turns an XML element back into a live command or response object by reading its Type attribute
 * and calling the constructor of the matching class, which then parses the remaining attributes
 * and children. Each command's Export writes that Type string, so exporting and then calling
 * CreateCommand rebuilds an equivalent instance; Command.CleanCommand relies on this to make a
 * fresh copy. Some constructors also receive this factory or the config object factory it holds. A
 * Type that no case handles throws ConfigException. Both methods are virtual, so a subclass can
 * add types.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Comm.Snoop;

namespace SELLELIN.valreNo.EditModel.Comm
{
    public class CommandFactory : ICommandFactory
    {
        /// <summary>
        /// Set once in the constructor and passed to every constructor that takes it.
        /// </summary>
        private IConfigObjectFactory configObjectFactory;

        public IConfigObjectFactory ConfigObjectFactory
        {
            get { return configObjectFactory; }
        }

        /// <summary>
        /// Stores the argument without a null check, so a null factory reaches the constructors
        /// that use it.
        /// </summary>
        public CommandFactory(IConfigObjectFactory configObjectFactory)
        {
             this.configObjectFactory = configObjectFactory;           
        }

        /// <summary>
        /// For example, &lt;Command Type="ClearSFQCommand" CmdId="7" ClearAll="True"/&gt; selects
        /// ClearSFQCommand(elem). The base constructor in that class then reads CmdId 7, and its
        /// own constructor sets ClearAllSFQs to true.
        /// </summary>
        public virtual Command CreateCommand(XmlElement elem)
        {
            // XmlElement.GetAttribute returns an empty string for a missing attribute, so an
            // element with no Type goes to the default branch.
            string type = elem.GetAttribute("Type");
            switch (type)
            {
                // A switch on a string compares exactly and is case-sensitive. Each label must
                // equal, character for character, the Type string the class's Export writes, for
                // example "ClearEventCommand". The compiler rejects duplicate labels, and the
                // order of the cases has no effect on the result.
                case "AbortCommand":
                    return new AbortCommand(elem);
                case "AcceptLicensesCommand":
                    return new AcceptLicensesCommand(elem);
                case "AddPermissionCommand":
                    return new AddPermissionCommand(elem);
                case "AddRoleCommand":
                    return new AddRoleCommand(elem);
                // Event types are built through the same table. Because CreateCommand returns them
                // as Command, they are Command subtypes and travel in the same XML envelope.
                case "BFDiagnosticEvent":
                    return new BFDiagnosticEvent(elem);
                case "BFEndpointStatusEvent":
                    return new BFEndpointStatusEvent(elem);
                case "BFLicenseExpiredEvent":
                    return new BFLicenseExpiredEvent(elem);
                case "BFNeedsAttentionEvent":
                    return new BFNeedsAttentionEvent(elem);
                case "ChangeApplianceNameCommand":
                    return new ChangeApplianceNameCommand(elem);
                case "ChangePasswordCommand":
                    return new ChangePasswordCommand(elem);
                case "ClearEndpointStatusCommand":
                    return new ClearEndpointStatusCommand(elem);
                case "ClearEventCommand":
                    return new ClearEventCommand(elem);
                case "ClearSFQCommand":
                    return new ClearSFQCommand(elem);
                case "ClearTriggerStatsCommand":
                    return new ClearTriggerStatsCommand(elem);
                case "CompositeCommand":
                    // The composite types receive this factory instance. Because it is passed as
                    // this, any subclass override of the virtual methods comes along with it.
                    return new CompositeCommand(this, elem);
                case "CompositeEditCommand":
                    return new CompositeEditCommand(this, elem);
                case "ConfigureNetworkSettingsCommand":
                    return new ConfigureNetworkSettingsCommand(elem);
                case "CopyFileCommand":
                    return new CopyFileCommand(elem);
                case "CreateBackupCommand":
                    return new CreateBackupCommand(elem);
                case "CreateLicenseBundleCommand":
                    return new CreateLicenseBundleCommand(elem);
                case "CreateRoleCommand":
                    return new CreateRoleCommand(elem);
                case "CreateUserCommand":
                    return new CreateUserCommand(elem);
                case "DebugMapCommand":
                    return new DebugMapCommand(elem);
                case "DebugMapResultsEvent":
                    return new DebugMapResultsEvent(elem);
                case "DiagnosticCommand":
                    return new DiagnosticCommand(elem);
                case "DeleteFileCommand":
                    return new DeleteFileCommand(elem);
                case "DeleteRoleCommand":
                    return new DeleteRoleCommand(elem);
                case "DeleteUserCommand":
                    return new DeleteUserCommand(elem);
                case "DeleteUserFunctoidCommand":
                    return new DeleteUserFunctoidCommand(elem);
                case "DownloadFileCommand":
                    return new DownloadFileCommand(elem);
                case "EditControlStatusCommand":
                    return new EditControlStatusCommand(elem);
                case "EditGeneralInfoCommand":
                    return new EditGeneralInfoCommand(elem);
                case "EditLogSettingsCommand":
                    return new EditLogSettingsCommand(elem);
                case "EditRouteCommand":
                    return new EditRouteCommand(elem);
                case "EditTimeSettingsCommand":
                    return new EditTimeSettingsCommand(elem);
                case "EditUserFunctoidCommand":
                    // Types that take configObjectFactory get the instance stored at construction.
                    return new EditUserFunctoidCommand(configObjectFactory, elem);
                case "EditWebServiceSettingsCommand":
                    return new EditWebServiceSettingsCommand(elem);
                case "EditRESTWebServiceSettingsCommand":
                    return new EditRESTWebServiceSettingsCommand(elem);
                case "EnumCommand":
                    return new EnumCommand(elem);
                case "EnumDBsCommand":
                    return new EnumDBsCommand(elem);
                case "EnumerateTablesAndRoutinesCommand":
                    return new EnumerateTablesAndRoutinesCommand(elem);
                case "ExecuteSupportBundleCommand":
                    return new ExecuteSupportBundleCommand(elem);

                // The Get...Command query types below each take only the element.
                case "GetDeviceIDCommand":
                    return new GetDeviceIDCommand(elem);
                case "GetDevCommStatusCommand":
                    return new GetDevCommStatusCommand(elem);
                case "GetDevInfoCommand":
                    return new GetDevInfoCommand(elem);
                case "GetDrvLibListCommand":
                    return new GetDrvLibListCommand(elem);
                case "GetEndpointStatusCommand":
                    return new GetEndpointStatusCommand(elem);
                case "GetLicenseInfoCommand":
                    return new GetLicenseInfoCommand(elem);
                case "GetLicenseRecordCommand":
                    return new GetLicenseRecordCommand(elem);
                case "GetMassUpdateableCommand":
                    return new GetMassUpdateableCommand(elem);
                case "GetModeCommand":
                    return new GetModeCommand(elem);
                case "GetModuleStatusCommand":
                    return new GetModuleStatusCommand(elem);
                case "GetNetworkRoutesCommand":
                    return new GetNetworkRoutesCommand(elem);
                case "GetNetworkSettingsCommand":
                    return new GetNetworkSettingsCommand(elem);
                case "GetPowerModeCommand":
                    return new GetPowerModeCommand(elem);
                case "GetProjectStatusCommand":
                    return new GetProjectStatusCommand(elem);
                case "GetScheduledConnectionInfoCommand":
                    return new GetScheduledConnectionInfoCommand(elem);
                case "GetSecurityDBCommand":
                    return new GetSecurityDBCommand(elem);
                case "GetSFQStatusCommand":
                    return new GetSFQStatusCommand(elem);
                case "GetSystemLimitsCommand":
                    return new GetSystemLimitsCommand(elem);
                case "GetTriggerStatusCommand":
                    return new GetTriggerStatusCommand(elem);

                // This import command and ValidateConnectionCommand further down are the only
                // non-edit types here that also take the config object factory.
                case "ImportSchemaFromEndpointCommand":
                    return new ImportSchemaFromEndpointCommand(configObjectFactory, elem);
                case "InstallLicenseCommand":
                    return new InstallLicenseCommand(elem);
                case "ListDBSchemasCommand":
                    return new ListDBSchemasCommand(elem);
                case "ListEventsCommand":
                    return new ListEventsCommand(elem);
                case "ListFilesCommand":
                    return new ListFilesCommand(elem);
                case "ListLocksCommand":
                    return new ListLocksCommand(elem);
                case "ListRestorePointsCommand":
                    return new ListRestorePointsCommand(elem);
                case "ListTablesAndRoutinesCommand":
                    return new ListTablesAndRoutinesCommand(elem);
                case "ListTimeZonesCommand":
                    return new ListTimeZonesCommand(elem);
                case "LockCommand":
                    return new LockCommand(elem);
                case "LoginCommand":
                    return new LoginCommand(elem);
                case "LogMessageCommand":
                    return new LogMessageCommand(elem);
                case "LogMessageEditCommand":
                    return new LogMessageEditCommand(elem);

                case "PackageLogsCommand":
                    return new PackageLogsCommand(elem);

                case "ReadEventLogCommand":
                    return new ReadEventLogCommand(elem);
                case "ReadTagsCommand":
                    return new ReadTagsCommand(elem);
                case "ReconfigureCommand":
                    return new ReconfigureCommand(elem);
                case "RedoCommand":
                    return new RedoCommand(elem);
                case "RemovePermissionCommand":
                    return new RemovePermissionCommand(elem);
                case "RemoveRoleCommand":
                    return new RemoveRoleCommand(elem);
                case "ResetFailoverCommand":
                    return new ResetFailoverCommand(elem);
                case "ResolveReferencesCommand":
                    return new ResolveReferencesCommand(elem);
                case "RestoreBackupCommand":
                    return new RestoreBackupCommand(elem);
                case "RestoreSystemCommand":
                    return new RestoreSystemCommand(elem);

                case "SetMACAddressCommand":
                    return new SetMACAddressCommand(elem);
                case "SetModeCommand":
                    return new SetModeCommand(elem);
                case "SetPowerModeCommand":
                    return new SetPowerModeCommand(elem);
                case "SetProjectModeCommand":
                    return new SetProjectModeCommand(elem);
                case "SetTriggerModeCommand":
                    return new SetTriggerModeCommand(elem);
                case "ShutdownCommand":
                    return new ShutdownCommand(elem);
                case "SnoopGetDataCommand":
                    return new SnoopGetDataCommand(elem);
                case "SnoopListServersCommand":
                    return new SnoopListServersCommand(elem);
                case "SnoopStartCommand":
                    return new SnoopStartCommand(elem);
                case "SnoopStopCommand":
                    return new SnoopStopCommand(elem);

                case "TimeSettingsRenameCommand":
                    return new TimeSettingsRenameCommand(elem);

                case "UndoCommand":
                    return new UndoCommand(elem);
                case "UnlockCommand":
                    return new UnlockCommand(elem);
                case "UploadFileCommand":
                    return new UploadFileCommand(elem);

                case "ValidateConnectionCommand":
                    return new ValidateConnectionCommand(configObjectFactory, elem);

                case "WriteTagsCommand":
                    return new WriteTagsCommand(elem);

                case "YFTriggerErrorCommand":
                    return new YFTriggerErrorCommand(elem);
                // From here the cases are grouped by configured object as create, edit and delete.
                // The Create and Edit forms take configObjectFactory, and most Delete forms take
                // only the element.
                case "CreateAdapterCommand":
                    return new CreateAdapterCommand(configObjectFactory, elem);
                case "EditAdapterCommand":
                    return new EditAdapterCommand(configObjectFactory, elem);
                case "DeleteAdapterCommand":
                    return new DeleteAdapterCommand(elem);
                case "CreateDevInstCommand":
                    return new CreateDevInstCommand(configObjectFactory, elem);
                case "EditDevInstCommand":
                    return new EditDevInstCommand(configObjectFactory, elem);
                case "DeleteDevInstCommand":
                    return new DeleteDevInstCommand(elem);
                case "CreateEndpointCommand":
                    return new CreateEndpointCommand(configObjectFactory, elem);
                case "EditEndpointCommand":
                    return new EditEndpointCommand(configObjectFactory, elem);
                case "DeleteEndpointCommand":
                    return new DeleteEndpointCommand(elem);
                // Starting and stopping an endpoint take only the element.
                case "StartEndpointCommand":
                    return new StartEndpointCommand(elem);
                case "StopEndpointCommand":
                    return new StopEndpointCommand(elem);
                case "CreateStructDefCommand":
                    return new CreateStructDefCommand(configObjectFactory, elem);
                case "EditStructDefCommand":
                    return new EditStructDefCommand(configObjectFactory, elem);
                case "DeleteStructDefCommand":
                    return new DeleteStructDefCommand(elem);
                case "CreateTagInstCommand":
                    return new CreateTagInstCommand(configObjectFactory, elem);
                case "EditTagInstCommand":
                    return new EditTagInstCommand(configObjectFactory, elem);
                case "DeleteTagInstCommand":
                    return new DeleteTagInstCommand(elem);
                case "CreateMapCommand":
                    return new CreateMapCommand(configObjectFactory, elem);
                case "EditMapCommand":
                    return new EditMapCommand(configObjectFactory, elem);
                case "DeleteMapCommand":
                    return new DeleteMapCommand(elem);
                case "CreateProjectCommand":
                    return new CreateProjectCommand(configObjectFactory, elem);
                case "EditProjectCommand":
                    return new EditProjectCommand(configObjectFactory, elem);
                case "DeleteProjectCommand":
                    return new DeleteProjectCommand(elem);
                case "CreateTriggerCommand":
                    return new CreateTriggerCommand(configObjectFactory, elem);
                case "EditTriggerCommand":
                    return new EditTriggerCommand(configObjectFactory, elem);
                case "DeleteTriggerCommand":
                    return new DeleteTriggerCommand(elem);
                case "CreateSchemaCommand":
                    return new CreateSchemaCommand(configObjectFactory, elem);
                case "EditSchemaCommand":
                    return new EditSchemaCommand(configObjectFactory, elem);
                case "DeleteSchemaCommand":
                    return new DeleteSchemaCommand(elem);
                case "CreateUISchemaCommand":
                    return new CreateUISchemaCommand(configObjectFactory, elem);
                case "EditUISchemaCommand":
                    return new EditUISchemaCommand(configObjectFactory, elem);
                case "DeleteUISchemaCommand":
                    // This is the one Delete form in the grouped block that also takes the config
                    // object factory.
                    return new DeleteUISchemaCommand(configObjectFactory, elem);
                case "CreateMessagePathCommand":
                    return new CreateMessagePathCommand(configObjectFactory, elem);
                case "EditMessagePathCommand":
                    return new EditMessagePathCommand(configObjectFactory, elem);
                case "DeleteMessagePathCommand":
                    return new DeleteMessagePathCommand(elem);

                // The FTP and SMTP profile commands take only the element.
                case "CreateFTPProfileCommand":
                    return new CreateFTPProfileCommand(elem);
                case "EditFTPProfileCommand":
                    return new EditFTPProfileCommand(elem);
                case "DeleteFTPProfileCommand":
                    return new DeleteFTPProfileCommand(elem);
                case "CreateSMTPProfileCommand":
                    return new CreateSMTPProfileCommand(elem);
                case "EditSMTPProfileCommand":
                    return new EditSMTPProfileCommand(elem);
                // Here the Type string is "DeleteSMTPProfileCommand" but the class is
                // DeleteSmtpProfileCommand; only the string matters for matching.
                case "DeleteSMTPProfileCommand":
                    return new DeleteSmtpProfileCommand(elem);

                // The certificate commands take only the element.
                case "CreateCertCommand":
                    return new CreateCertCommand(elem);
                case "DeleteCertCommand":
                    return new DeleteCertCommand(elem);
                case "CreateStoreCertCommand":
                    return new CreateStoreCertCommand(elem);
                case "DeleteStoreCertCommand":
                    return new DeleteStoreCertCommand(elem);
                case "GetCertCommand":
                    return new GetCertCommand(elem);
                case "CreateCertsBackupCommand":
                    return new CreateCertsBackupCommand(elem);
                case "RestoreCertsCommand":
                    return new RestoreCertsCommand(elem);
                default :
                    // This catches unknown, misspelled and missing types. The message includes the
                    // Type value, which is empty when the attribute is absent.
                    throw new ConfigException("Unknown command type: " + type);
            }
        }    
        
        /// <summary>
        /// Works like CreateCommand but for replies. It reads the same Type attribute and has its
        /// own set of labels.
        /// </summary>
        public virtual CommandResponse CreateCommandResponse(XmlElement elem)
        {
            string type = elem.GetAttribute("Type");
            switch (type)
            {
                case "CommandResponse":
                    return new CommandResponse(elem);
                case "CompositeCommandResponse":
                    // The composite response receives this factory instance, just as the composite
                    // commands do.
                    return new CompositeCommandResponse(this, elem);
                case "DownloadFileResponse":
                    return new DownloadFileResponse(elem);
                case "EnumerateTablesAndRoutinesResponse":
                    // This is the only response type that takes the config object factory.
                    return new EnumerateTablesAndRoutinesResponse(configObjectFactory, elem);
                case "GetCertResponse":
                    return new GetCertResponse(elem);
                case "GetDeviceIDResponse":
                    return new GetDeviceIDResponse(elem);
                case "GetDevCommStatusResponse":
                     return new GetDevCommStatusResponse(elem);
                case "GetDevInfoResponse":
                    return new GetDevInfoResponse(elem);
                case "GetScheduledConnectionInfoResponse":
                    return new GetScheduledConnectionInfoResponse(elem);
                case "FileCreatedResponse":
                    return new FileCreatedResponse(elem);
                case "GetEndpointStatusResponse":
                    return new GetEndpointStatusResponse(elem);
                case "GetNetworkSettingsResponse":
                    return new GetNetworkSettingsResponse(elem);
                case "IntListResponse":
                    return new IntListResponse(elem);
                case "LicenseInfoResponse":
                    return new LicenseInfoResponse(elem);
                case "ListDBSchemasResponse":
                    return new ListDBSchemasResponse(elem);
                case "ListFilesResponse":
                    return new ListFilesResponse(elem);
                case "ListRestorePointsResponse":
                    return new ListRestorePointsResponse(elem);
                case "ListTablesAndRoutinesResponse":
                    return new ListTablesAndRoutinesResponse(elem);
                case "ListTimeZonesResponse":
                    return new ListTimeZonesResponse(elem);
                case "LoginResponse":
                    return new LoginResponse(elem);
                case "GetLicenseRecordResponse":
                    return new GetLicenseRecordResponse(elem);
                case "GetModeResponse":
                    return new GetModeResponse(elem);
                case "GetModuleStatusResponse":
                    return new GetModuleStatusResponse(elem);
                case "GetNetworkRoutesResponse":
                    return new GetNetworkRoutesResponse(elem);
                case "GetPowerModeResponse":
                    return new GetPowerModeResponse(elem);
                case "GetMassUpdateableResponse":
                    return new GetMassUpdateableResponse(elem);
                case "GetProjectStatusResponse":
                    return new GetProjectStatusResponse(elem);
                case "GetSecurityDBResponse":
                    return new GetSecurityDBResponse(elem);
                case "GetSFQStatusResponse":
                    return new GetSFQStatusResponse(elem);
                case "GetSystemLimitsResponse":
                    return new GetSystemLimitsResponse(elem);
                case "GetTriggerStatusResponse":
                    return new GetTriggerStatusResponse(elem);
                case "LockFailedResponse":
                    return new LockFailedResponse(elem);
                case "ListEventsResponse":
                    return new ListEventsResponse(elem);
                case "ListLocksResponse":
                    return new ListLocksResponse(elem);
                case "ReadEventLogResponse":
                    return new ReadEventLogResponse(elem);
                case "ReadTagsResponse":
                    return new ReadTagsResponse(elem);
                case "RestoreCertsResponse":
                    return new RestoreCertsResponse(elem);
                case "SFQNotEmptyResponse":
                    return new SFQNotEmptyResponse(elem);


                case "SnoopGetDataResponse":
                    return new SnoopGetDataResponse(elem);
                case "SnoopListServersResponse":
                    return new SnoopListServersResponse(elem);
                case "StringListResponse":
                    return new StringListResponse(elem);
                case "UnsolicitedCommandResponse":
                    // The unsolicited response also receives this factory instance.
                    return new UnsolicitedCommandResponse(this, elem);

                case "YFResponse":
                    return new YFResponse(elem);

                default :
                    // An unrecognised response Type throws ConfigException, whose message includes
                    // the Type value.
                    throw new ConfigException("Unknown command type: " + type);
            }
        }
    }
}
