/*
 * Turns an XML element into one of the admin command or event objects. It picks the class from the
 * element's Type attribute and passes the whole element to that class's constructor. Responses are
 * never built here.
 */
using System;

using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Commands
{
	public class AdminCommandFactory : ICommandFactory
	{
		#region ICommandFactory Members

		public Command CreateCommand(Tools.IXmlElement elem, CommandFactorySet commandFactories)
		{
			// The match is exact and case-sensitive. A Type value that matches none of the cases
			// falls through to the null return, so callers get null rather than an exception.
			switch (elem.GetAttribute("Type"))
			{
				case "RTDiagnosticEvent":
					return new AdminRTDiagnosticEvent(elem);

				case "ChangePasswordCommand":
					return new AdminChangePasswordCommand(elem);

				case "AddRoleCommand":
					return new AdminAddRoleCommand(elem);

				case "RemoveRoleCommand":
					return new AdminRemoveRoleCommand(elem);

				case "CreateUserCommand":
					return new AdminCreateUserCommand(elem);

				case "DeleteUserCommand":
					return new AdminDeleteUserCommand(elem);

				case "SetModeCommand":
					return new AdminSetModeCommand(elem);

				case "NeedsAttentionEvent":
					return new AdminNeedsAttentionEvent(elem);

				case "ClearEventCommand":
					return new AdminClearEventCommand(elem);

				case "ExecuteSupportBundleCommand":
					return new AdminExecuteSupportBundleCommand(elem);

				case "InstallLicenseCommand":
					return new AdminInstallLicenseCommand(elem);

				case "RTLicenseExpiredEvent":
					return new AdminRTLicenseExpiredEvent(elem);
			}

			return null;
		}

		/// <summary>
		/// Returns null for every element, whatever it holds.
		/// </summary>
		public CommandResponse CreateCommandResponse(Tools.IXmlElement elem, CommandFactorySet factories)
		{
			return null;
		}

		#endregion
	}
}
