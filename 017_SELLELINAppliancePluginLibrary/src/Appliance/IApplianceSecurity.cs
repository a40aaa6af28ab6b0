using System.Collections.Generic;

using SELLELIN.valreNo.CommBase.Security;

namespace SELLELIN.AppliancePluginLibrary.Appliance
{
    /// <summary>
    /// Class for representing the security specific permissions that have been authorized for an account
    /// </summary>
    public interface IApplianceSecurity
    {
        /// <summary>
        /// Replaces the authorized permission set for the account; Clear removes it all.
        /// </summary>
        void Authorize(IEnumerable<Permission> permissions);
        void Clear();

        /// <summary>
        /// Allowed and Restricted are separate queries, so a permission absent from the set need
        /// not answer true to either.
        /// </summary>
        bool Allowed(Permission permission);
        bool Allowed(string permissionName);

        bool Restricted(Permission permission);
        bool Restricted(string permissionName);
    }

}
