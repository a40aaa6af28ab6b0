using SELLELIN.valreNo.CommBase;
using SELLELIN.Tools;
using SELLELIN.AppliancePluginLibrary.Appliance;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Commands
{
	/// <summary>
	/// Stands in for CreateUserCommand on the admin side so a submitted user creation raises an
	/// event instead of creating the user.
	/// </summary>
	public class AdminCreateUserCommand : CreateUserCommand
	{
		public AdminCreateUserCommand(string username, string password)
			: base(username, password)
		{ }//End constructor

		public AdminCreateUserCommand(IXmlElement elem)
			: base(elem)
		{ }//End constructor

		/// <summary>
		/// This method is a 'hackup' for the admin bits.
		/// It allows us to listen for submitted user additions
		/// This occurs as both the Admin and AppListener are using the CreateUserCommand object
		/// </summary>
		public override CommandResponse Execute(string username, SELLELIN.valreNo.CommBase.ConfigBase cfg)
		{
			// A config that is not an IUIConfig, or one without an appliance, skips the event but
			// still reports success.
			IUIConfig config = cfg as IUIConfig;

			if (config != null && config.Appliance != null)
			{
				config.Appliance.RaiseUserCreated(new SELLELIN.valreNo.CommBase.Security.User(Username));
			}//End if

			// Success is always returned, whether or not the event was raised.
			return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
		}//End method: Execute
	}//End class: AdminCreateUserCommand
}
