using System;
using System.Collections.Generic;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EvriRoUtils;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.ManagerObjects
{
    /// <summary>
    /// A user was created on the appliance (Appliance.UserCreated).
    /// </summary>
    public class NewUserEventArgs : EventArgs
    {
        public User NewUser { get; private set; }

        public NewUserEventArgs(User user)
        {
            NewUser = user;
        }
    }

    /// <summary>
    /// A user was deleted from the appliance (Appliance.UserDeleted).
    /// </summary>
    public class DeleteUserEventArgs : EventArgs
    {
        public string Username { get; private set; }

        public DeleteUserEventArgs(string username)
        {
            Username = username;
        }
    }

    /// <summary>
    /// A role was given to or taken from a user (Appliance.RoleAdded/RoleRemoved).
    /// </summary>
    public class RoleEventArgs : EventArgs
    {
        public string Username { get; private set; }
        public string Role { get; private set; }

        public RoleEventArgs(string username, string role)
        {
            Username = username;
            Role = role;
        }
    }

    /// <summary>
    /// A licence option the appliance reported (option name and value).
    /// </summary>
    public class LicenseOption
    {
        public string Option { get; private set; }
        public string Value { get; private set; }

        public LicenseOption(string option, string value)
        {
            Option = option;
            Value = value;
        }
    }

    /// <summary>
    /// The permissions of the logged-in user, as the appliance sent them at login.
    /// </summary>
    public class UIPermissionChecker : ISecurityProvider
    {
        public string Username { get; private set; }
        public Set<Permission> Permissions { get; private set; }

        public UIPermissionChecker(string username, Set<Permission> permissions)
        {
            Username = username;
            Permissions = permissions;
        }

        /// <summary>
        /// True when the logged-in user holds the permission.
        /// </summary>
        public bool CheckPermission(string permission)
        {
            return CheckPermission(Username, permission);
        }

        /// <summary>
        /// True when the logged-in user holds the permission; other users hold none here.
        /// </summary>
        public bool CheckPermission(string username, string permission)
        {
            if (username != Username || Permissions == null)
                return false;
            foreach (Permission p in Permissions)
            {
                if (p.Name == permission)
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// An endpoint event arrived from the appliance.
    /// </summary>
    public delegate void EndpointEventHandler(object sender, BFEndpointStatusEvent e);
}

namespace SELLELIN.valreNo.EditModel.ManagerObjects
{
    /// <summary>
    /// An unsolicited command that runs against the appliance image that received it
    /// (ApplianceImage sets Context before executing it).
    /// </summary>
    public interface IBrowseAppsCommand
    {
        ApplianceImage Context { get; set; }
    }
}
