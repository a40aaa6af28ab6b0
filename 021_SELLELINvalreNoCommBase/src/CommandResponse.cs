/*
 * Carries the result of a command: the id of the command it answers, a CommandStatus and an
 * optional failure reason. It converts to and from an XML element using the same attribute names
 * both ways. Subclasses extend both directions with their own data after calling the base.
 * WasSuccessful folds the many status values into success or not.
 */
using System;
using System.Globalization;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    public class CommandResponse:IXMLExportable
    {
        /// <summary>
        /// Statuses travel in XML by name, since Export uses ToString and the XML constructor uses
        /// Enum.Parse, so renaming a member breaks reading replies built with the old name. The
        /// numeric values matter too, because WillRequireRestart returns one as an int.
        /// </summary>
        public enum CommandStatus
        {
            Success,
            Failure,
            LoginSuccessful,
            NotLoggedIn,
            LockFailed,
            VersionMismatch,
            NothingToUndo,
            NothingToRedo,
            ObjectNotFound,
            ObjectAlreadyExists,
            LocksRequired,
            CompositeCommandFailed,
            UnsolicitedResponse,
            ParentMissing,
            FileCreated,
            FileOpenFailed,
            FileNotFound,
            FileReadFailed,
            FileMoveFailed,
            DownloadedData,
            YFCommandFailed,
            GotTriggerStatus,
            UnresolvedReferences,
            GotMode,
            GotProjectStatus,
            GotEndpointStatus,
            SFQNotEmpty,
            GotSFQStatus,
            GotDeviceID,
            ReadTags,
            ListedLocks,
            BadMode,
            ObjectInvalid,
            GotLicenseInfo,
            GotSecurityDB,
            AccessDenied,
            WrongLicenseVersion,
            LicenseExpired,
            GotNetworkSettings,
            ListedRestorePoints,
            ReadEventLog,
            LicenseInvalid,
            ListedTimeZones,
            GotSystemLimits,
            PowerModeMismatch,
            GotModuleStatus,
            ListedTablesAndRoutines,
            EnumeratedSchemas,
            LicenseHWMismatch,
            LicenseGracePeriodStarted,
            LicenseGracePeriodUsed,
            RestartRequired,
            ListedEvents,
            GotLicenseRecord,
            ListedDBSchemas,
            GotPowerMode,
            ParseFailure,
            GotScheduledConnectionInfo,
            DeviceAtPhycialLocation,
            GotNetworkRoutes,
            GotPluginInfo,
            GotApplianceManagerInfo,
            GotApplianceType,
            BadExtract,
            BadFWInstall,
        }

        private int cmdId;
        private CommandStatus status;
        /// <summary>
        /// Export writes this only when it is non-empty.
        /// </summary>
        public string FailureReason;

        /// <summary>
        /// Only the statuses listed here count as success. Any other value, such as Failure,
        /// LockFailed or RestartRequired, falls to the default branch and gives false, so a new
        /// success-type status must be added to this list.
        /// </summary>
        public bool WasSuccessful()
        {
            switch (status)
            {
                case CommandStatus.Success:
                case CommandStatus.LoginSuccessful:
                case CommandStatus.FileCreated:
                case CommandStatus.DownloadedData:
                case CommandStatus.GotTriggerStatus:
                case CommandStatus.GotMode:
                case CommandStatus.GotProjectStatus:
                case CommandStatus.GotEndpointStatus:
                case CommandStatus.GotSFQStatus:
                case CommandStatus.GotDeviceID:
                case CommandStatus.ReadTags:
                case CommandStatus.ListedLocks:
                case CommandStatus.GotLicenseInfo:
                case CommandStatus.GotSecurityDB:
                case CommandStatus.GotNetworkSettings:
                case CommandStatus.ListedRestorePoints:
                case CommandStatus.ReadEventLog:
                case CommandStatus.ListedTimeZones:
                case CommandStatus.GotSystemLimits:
                case CommandStatus.GotModuleStatus:
                case CommandStatus.ListedTablesAndRoutines:
                case CommandStatus.EnumeratedSchemas:
                case CommandStatus.LicenseGracePeriodStarted:
                case CommandStatus.ListedEvents:
                case CommandStatus.GotLicenseRecord:
                case CommandStatus.ListedDBSchemas:
                case CommandStatus.GotPluginInfo:
                case CommandStatus.GotApplianceType:
                    return true;
                default:
                    return false;
            }
        }

        public int CmdId
        {
            get { return cmdId; }
            set { cmdId = value; }
        }

        public CommandStatus Status
        {
            get { return status; }
            // Only subclasses can change the status after construction.
            protected set { status = value; }
        }

        /// <summary>
        /// Subclasses can override this to report a status other than Status; the base returns
        /// Status unchanged.
        /// </summary>
        public virtual CommandStatus GetLastStatus()
        {
            return Status;
        }

        /// <summary>
        /// CmdId stays 0 until it is set.
        /// </summary>
        public CommandResponse()
        {
            status = CommandStatus.Success;
        }

        public CommandResponse(int cmdId, CommandStatus status)
        {
            this.cmdId = cmdId;
            this.status = status;
        }
        public CommandResponse(int cmdId, CommandStatus status, string failureReason)
        {
            this.cmdId = cmdId;
            this.status = status;
            this.FailureReason = failureReason;
        }

        public CommandResponse(IXmlElement elem)
        {
            cmdId = int.Parse(elem.GetAttribute("CmdId"), CultureInfo.InvariantCulture);
            // Enum.Parse is case-sensitive and throws on an unknown name, and int.Parse throws on
            // a non-numeric CmdId, so a malformed reply fails here instead of yielding a default
            // response.
            status = (CommandStatus)Enum.Parse(typeof(CommandStatus), elem.GetAttribute("Status"));
            FailureReason = elem.GetAttribute("FailureReason");
        }

        public virtual IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = doc.CreateElement("CommandResponse");
            // Subclasses call this and then overwrite Type with their own class name.
            elem.SetAttribute("Type", "CommandResponse");
            elem.SetAttribute("CmdId", cmdId.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("Status", status.ToString());
            if (!string.IsNullOrEmpty(FailureReason))
            {
                elem.SetAttribute("FailureReason", FailureReason);
            }

            return elem;
        }
    }
}
