using System;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
	/// <summary>
	/// This command is used to restore system default setings
	/// </summary>
	public class RestoreSystemCommand : SettingsCommand
	{
		public override string URL
		{
			get
			{
				// Endpoint used for this command over HTTP.
				return "/runtime/appliance/restoresystem";
			}
		}

		public override Int32 HTTPMethod
		{
			get
			{
				// The numeric method code; its meaning is defined by the callers of HTTPMethod.
				return 2;
			}
		}

		/// <summary>
		/// 5.5 * 60 gives 330 seconds, or 5 minutes 30 seconds. ReconnectTime gives a further 90
		/// seconds past that.
		/// </summary>
		public static readonly TimeSpan ExecuteTime = TimeSpan.FromSeconds(5.5 * 60);
		public static readonly TimeSpan ReconnectTime = TimeSpan.FromMinutes(7);


		/// <summary>
		/// Constructor called by ClientSideCommandFactory.CreateRestoreSystem
		/// </summary>
		public RestoreSystemCommand()
		{
		}

		/// <summary>
		/// Constructor called by the CommandFactory to create a command instance from XML
		/// </summary>
		/// <param name="elem"></param>
		public RestoreSystemCommand(IXmlElement elem)
			: base(elem)
		{
		}

		/// <summary>
		/// The returned value is a restart code understood by callers; any change must stay in line
		/// with them.
		/// </summary>
		public override int WillRequireRestart(ConfigBase config)
		{
			// restore database will break relations between a tag instance and a TRModelPath, so
			// need to require a reset when this command is applied
			return 8;
		}

		public override IXmlElement Export(IXmlDocument doc)
		{
			IXmlElement ret = base.Export(doc);
			ret.SetAttribute("Type", "RestoreSystemCommand");
			return ret;
		}

		public override string GetAuditMessage(string username)
		{
			return username + " restored system default settings";
		}
	}
}
