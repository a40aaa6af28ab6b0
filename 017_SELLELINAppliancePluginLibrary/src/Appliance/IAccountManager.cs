/*
 * Event argument classes for account changes. A created user arrives as a User object, while
 * deletions and role additions or removals identify the user, and the role, by string. All values
 * are fixed by the constructors.
 */
using System;
using SELLELIN.valreNo.CommBase.Security;

namespace SELLELIN.AppliancePluginLibrary.Appliance
{
    public class UserCreatedEventArgs : EventArgs
    {
        public User User { get; private set; }

        public UserCreatedEventArgs(User user)
        {
            User = user;
        }
    }

    public class UserDeletedEventArgs : EventArgs
    {
        /// <summary>
        /// Holds a string rather than a User, unlike UserCreatedEventArgs.
        /// </summary>
        public string User { get; private set; }

        public UserDeletedEventArgs(string user)
        {
            User = user;
        }
    }

    public class RoleAddedEventArgs : EventArgs
    {
        public string User { get; private set; }
        public string Role { get; private set; }

        public RoleAddedEventArgs(string user, string role)
        {
            User = user;
            Role = role;
        }
    }

    public class RoleRemovedEventArgs : EventArgs
    {
        public string User { get; private set; }
        public string Role { get; private set; }

        public RoleRemovedEventArgs(string user, string role)
        {
            User = user;
            Role = role;
        }
    }
}
