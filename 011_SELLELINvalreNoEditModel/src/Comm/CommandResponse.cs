/*
 * Carries the outcome of one command: the id of the command it answers, a status value and an
 * optional failure text. It writes these to a CommandResponse XML element and reads them back from
 * one. Status is public to read, but only constructors and subclasses set it, which lets a
 * composite response downgrade its own status. WasSuccessful sorts each status into pass or fail,
 * and composite commands use that answer to decide whether to stop.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.EvriRoUtils;
using System.Globalization;

namespace SELLELIN.valreNo.EditModel.Comm {
	// Encapsulates the response to a command
	public class CommandResponse : IXMLExportable {
		// Command was successful
		public bool WasSuccessful() {
            // Only the statuses listed below count as success. Every other value falls to default
            // and counts as failure, including any enum member added later, so a new success
            // status must also be added here.
            switch (Status)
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
				case CommandStatus.GotPowerMode:
				case CommandStatus.GotCert:
				case CommandStatus.RestoredCerts:
				case CommandStatus.GotMassUpdateable:
					return true;
                default:
                    return false;
            }
		}

		private int cmdId;
		// Command response status
		private CommandStatus status;
		// Short list of reasons the command was not successful
		public string FailureReason;

		// Used to correlate this response with the original command
		public int CmdId {
			get {
				return cmdId;
			}
			set {
				cmdId = value;
			}
		}

		/// <summary>
		/// The setter is protected, so only this class and its subclasses change the status after
		/// construction; CompositeCommandResponse uses it to mark itself failed.
		/// </summary>
		public CommandStatus Status {
			get {
				return status;
			}
			protected set {
				status = value;
			}
		}

		/// <summary>
		/// Defaults to Success with command id 0.
		/// </summary>
		public CommandResponse() {
			status = CommandStatus.Success;
		}

		public CommandResponse(int cmdId, CommandStatus status) {
			this.cmdId = cmdId;
			this.status = status;
		}

		public CommandResponse(int cmdId, CommandStatus status, string failureReason) {
			this.cmdId = cmdId;
			this.status = status;
			FailureReason = failureReason;
		}

		/// <summary>
		/// Reads back what Export writes. A missing or non-numeric CmdId makes Int32.Parse throw,
		/// and Enum.Parse here is case-sensitive and throws on a name not in CommandStatus. A
		/// missing FailureReason attribute yields an empty string, not null.
		/// </summary>
		public CommandResponse(XmlElement elem) {
			cmdId = Int32.Parse(elem.GetAttribute("CmdId"), CultureInfo.InvariantCulture);
			status = (CommandStatus)Enum.Parse(typeof(CommandStatus), elem.GetAttribute("Status"));
			FailureReason = elem.GetAttribute("FailureReason");
		}

		public virtual XmlElement Export(XmlDocument doc) {
			XmlElement result = doc.CreateElement("CommandResponse");
			result.SetAttribute("Type", "CommandResponse");
			// Writes the id with the invariant number format so that the Int32.Parse in the XML
			// constructor reads it back the same under any culture.
			result.SetAttribute("CmdId", cmdId.ToString(CultureInfo.InvariantCulture.NumberFormat));
			// The status is written by name, not number. A null or empty FailureReason is left
			// out, so it reads back as an empty string.
			result.SetAttribute("Status", status.ToString());
            if (!String.IsNullOrEmpty(FailureReason)) {
			    result.SetAttribute("FailureReason", FailureReason);
			}
			return result;
		}
        
		// Command response status types
		public enum CommandStatus {
			/// <summary>
			/// Values are numbered from 0 in declaration order; the XML carries names, so only code
			/// that keeps the numbers depends on this order.
			/// </summary>
			Success = 0,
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
			GotCert,
			RestoredCerts,
			FileExtractionFailed,
			IncompatibleUpdateBundle,
			GotMassUpdateable
		}
	}
}
