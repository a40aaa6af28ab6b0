/*
 * Holds the username and password in memory between Login and Logout. Both methods set all three
 * properties and then raise IsLoggedInChanged, even when the state does not change.
 */
using System;
using SELLELIN.AppliancePluginLibrary;
using SELLELIN.Tools;

namespace SELLELIN.ApplianceManager.ServiceImplementations
{
    /// <summary>
    /// The credentials the user logged in with; appliances log in with them on load.
    /// </summary>
    public class Session : ISession
    {
        public void Login(string username, string password)
        {
            Username = username;
            Password = password;
            IsLoggedIn = true;
            // Raised only after all values are set, so handlers see the complete new state.
            EventHandlerUtility.Raise(IsLoggedInChanged, this, EventArgs.Empty);
        }

        public bool IsLoggedIn { get; private set; }

        public void Logout()
        {
            // Logout clears the stored credentials as well as the logged-in flag.
            Username = null;
            Password = null;
            IsLoggedIn = false;
            EventHandlerUtility.Raise(IsLoggedInChanged, this, EventArgs.Empty);
        }

        public string Username { get; private set; }

        public string Password { get; private set; }

        public event EventHandler IsLoggedInChanged;
    }
}
