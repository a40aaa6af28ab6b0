/*
 * Keeps the names of the granted permissions as a set. Authorize replaces the set, Clear empties
 * it, and every check is a name lookup, with Restricted being the exact negation of Allowed.
 */
using System.Collections.Generic;
using System.Linq;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.valreNo.CommBase.Security;

namespace SELLELIN.ApplianceManager.ApplianceNamespace
{
    /// <summary>
    /// The permissions the appliance granted at login; screens and tools ask it what is allowed.
    /// </summary>
    public class ApplianceSecurity : IApplianceSecurity
    {
        /// <summary>
        /// Empty until Authorize runs, so before login every permission is restricted.
        /// </summary>
        private HashSet<string> m_permissions = new HashSet<string>();

        public void Authorize(IEnumerable<Permission> permissions)
        {
            // A new set replaces the old one instead of merging into it, and duplicate names
            // collapse into one entry.
            m_permissions = new HashSet<string>(permissions.Select(p => p.Name));
        }

        public void Clear()
        {
            m_permissions = new HashSet<string>();
        }

        public bool Allowed(Permission permission)
        {
            return Allowed(permission.Name);
        }

        public bool Allowed(string permissionName)
        {
            return m_permissions.Contains(permissionName);
        }

        public bool Restricted(Permission permission)
        {
            return !Allowed(permission);
        }

        public bool Restricted(string permissionName)
        {
            return !Allowed(permissionName);
        }
    }
}
