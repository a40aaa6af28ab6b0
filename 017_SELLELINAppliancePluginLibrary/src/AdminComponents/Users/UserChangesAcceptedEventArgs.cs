/*
 * Carries, as event data, the user that results from accepted user changes together with the
 * commands produced for them; both are set once by the constructor and only readable from outside.
 */
using System;

using System.Collections.Generic;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.Security;
using SELLELIN.AppliancePluginLibrary.AdminComponents.Users;
using System.Collections;
using SELLELIN.valreNo.CommBase;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Users
{
	public class UserChangesAcceptedEventArgs : EventArgs
	{
		public UserChangesAcceptedEventArgs(User newUser, IEnumerable<Command> commands)
		{
			this.NewUser = newUser;
			this.Commands = commands;
		}

		public IEnumerable<Command> Commands { get; private set; }

		public User NewUser { get; private set; }
	}
}
