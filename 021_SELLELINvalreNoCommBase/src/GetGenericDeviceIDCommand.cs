using System;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.Security;

namespace SELLELIN.valreNo.CommBase
{
	/// <summary>
	/// This command retrieves the device Id when someone is not logged in.
	/// </summary>
	public class GetGenericDeviceIDCommand : Command
	{
		/// <summary>
		/// Reachable before login, so only the device id should be exposed through it.
		/// </summary>
		public override bool AllowBeforeLogin
		{
			get
			{
				return true;
			}
		}

		public override string URL
		{
			get
			{
				return "/runtime/appliance/deviceid";
			}
		}

		/// <summary>
		/// Called when a new command is being created by ClientSideCommandFactory
		/// </summary>
		public GetGenericDeviceIDCommand()
		{
		}

		/// <summary>
		/// Constructor called by the CommandFactory to create a command instance from XML
		/// </summary>
		/// <param name="elem"></param>
		public GetGenericDeviceIDCommand(IXmlElement elem)
			: base(elem)
		{
		}

		public override IXmlElement Export(IXmlDocument doc)
		{
			IXmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "GetGenericDeviceIDCommand");
			return elem;
		}

		public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
		{
			// The user and provider are ignored, so any caller passes this check.
			return true;  // Always allow this command since you are not logged in
		}
	}
}
