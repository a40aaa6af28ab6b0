/*
 * Builds manager-side command objects from XML. The element's Type attribute picks a Manager
 * subclass, which parses the element in its base constructor and adds manager-specific behaviour
 * in Execute or DoIt/UndoIt. Any Type not listed here goes to the base factory, so this class only
 * overrides the names it lists.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using System;
using System.Xml;

namespace SELLELIN.valreNo.valreNoManager.ManagerCommands
{
	public class ManagerCommandFactory : CommandFactory
	{
		public ManagerCommandFactory(IConfigObjectFactory configObjectFactory) : base(configObjectFactory)
		{
		}

		/// <summary>
		/// Matching is exact and case-sensitive. For example, Type="StopEndpointCommand" yields a
		/// ManagerStopEndpointCommand. Type="stopendpointcommand", or a missing attribute (which
		/// GetAttribute returns as an empty string), falls through to base.CreateCommand.
		/// </summary>
		public override Command CreateCommand(XmlElement elem)
		{
			string type = elem.GetAttribute("Type");

			switch (type)
			{
				// Commands that build configuration objects from the XML also receive the shared
				// config object factory.
				case "CreateProjectCommand": return new ManagerCreateProjectCommand(this.ConfigObjectFactory, elem);
				case "EditProjectCommand": return new ManagerEditProjectCommand(this.ConfigObjectFactory, elem);
				case "DeleteProjectCommand": return new ManagerDeleteProjectCommand(elem);

				case "SetProjectModeCommand": return new ManagerSetProjectModeCommand(elem);

                case "SetTriggerModeCommand": return new ManagerSetTriggerModeCommand (elem);
				case "StartEndpointCommand": return new ManagerStartEndpointCommand (elem);
				case "StopEndpointCommand": return new ManagerStopEndpointCommand(elem);
				case "SetModeCommand": return new ManagerSetModeCommand(elem);

				case "ClearEndpointStatusCommand": return new ManagerClearEndpointStatusCommand(elem);
				case "ClearEventCommand": return new ManagerClearEventCommand(elem);
				case "ClearSFQCommand": return new ManagerClearSFQCommand(elem);

				case "CreateDevInstCommand": return new ManagerCreateDevInstCommand(this.ConfigObjectFactory, elem);

				case "BFNeedsAttentionEvent": return new ManagerBFNeedsAttentionEvent(elem);
				case "BFEndpointStatusEvent": return new ManagerBFEndpointStatusEvent(elem);
				case "BFLicenseExpiredEvent": return new ManagerBFLicenseExpiredEvent(elem);
				case "BFDiagnosticEvent": return new ManagerBFDiagnosticEvent(elem);

                // The composite receives this factory itself as its ICommandFactory, not the
                // config object factory.
                case "CompositeEditCommand":
                    return new ManagerCompositeEditCommand(this, elem);

				case "InstallLicenseCommand": return new ManagerInstallLicenseCommand(elem);
				case "ReconfigureCommand": return new ManagerReconfigureCommand(elem);

				case "CreateUserCommand": return new ManagerCreateUserCommand (elem);
				case "DeleteUserCommand": return new ManagerDeleteUserCommand (elem);
				case "AddRoleCommand": return new ManagerAddRoleCommand (elem);
				case "RemoveRoleCommand": return new ManagerRemoveRoleCommand (elem);
				case "ChangePasswordCommand": return new ManagerChangePasswordCommand (elem);

				case "ConfigureNetworkSettingsCommand": return new ManagerConfigureNetworkSettingsCommand(elem);

				case "YFTriggerErrorCommand": return new ManagerYFTriggerErrorCommand(elem);
			}

			// Reached for every Type not matched above.
			return base.CreateCommand(elem);
		}
	}
}
