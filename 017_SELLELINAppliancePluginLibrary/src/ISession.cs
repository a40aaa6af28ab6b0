/*
 * Declares a user session where Login takes credentials, and IsLoggedIn with IsLoggedInChanged
 * reports the login state.
 */
using System;

namespace SELLELIN.AppliancePluginLibrary
{
    public interface ISession
    {
        void Login(string username, string password);
        bool IsLoggedIn { get; }
        void Logout();
        string Username { get; }
        string Password { get; }
        event EventHandler IsLoggedInChanged;
    }
}
