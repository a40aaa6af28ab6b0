/*
 * Holds permissions, roles and users in three name-keyed dictionaries, loaded from XML and
 * exported back in that order. CheckPermission looks at a user's direct permissions first, then at
 * those of each named role. Unknown users get false, and role names with no entry in Roles are
 * skipped. Roles and users hold permission names, not objects. The project helpers therefore keep
 * each per-project name consistent across the store and every role and user list.
 */
using System.Collections.Generic;
using System.Xml;

using SELLELIN.valreNo.EditModel.EvriRoUtils;

namespace SELLELIN.valreNo.EditModel.Security
{
    /// <summary>
    /// The appliance's permissions, roles and users keyed by name (GetSecurityDBResponse). Roles and
    /// users refer to permissions and roles by name.
    /// </summary>
    public class SecurityDB : IXMLExportable, ISecurityProvider
    {
        /// <summary>
        /// The permissions that exist once per project ("project:Permission").
        /// </summary>
        private static readonly Permission[] ProjectPermissions = { Permission.OPEN, Permission.EDIT, Permission.RUN };

        /// <summary>
        /// Keyed by Permission.Name, so renaming a permission means re-keying its entry, as
        /// RenameProjectPermissions does.
        /// </summary>
        public Dictionary<string, Permission> Permissions = new Dictionary<string, Permission>();
        public Dictionary<string, Role> Roles = new Dictionary<string, Role>();
        public Dictionary<string, User> Users = new Dictionary<string, User>();

        public SecurityDB()
        {
        }

        public SecurityDB(XmlElement elem)
        {
            foreach (XmlElement e in elem.SelectNodes("Permission"))
            {
                Permission p = new Permission(e);
                // Indexer assignment means a later element with a duplicate name replaces the
                // earlier one instead of throwing.
                Permissions[p.Name] = p;
            }

            foreach (XmlElement e in elem.SelectNodes("Role"))
            {
                Role r = new Role(e);
                Roles[r.Name] = r;
            }

            foreach (XmlElement e in elem.SelectNodes("User"))
            {
                User u = new User(e);
                Users[u.Name] = u;
            }
        }

        /// <summary>
        /// The constructor selects children by element name, so the order of the three groups here
        /// does not affect reloading.
        /// </summary>
        public XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = doc.CreateElement("SecurityDB");

            foreach (Permission p in Permissions.Values)
            {
                elem.AppendChild(p.Export(doc));
            }

            foreach (Role r in Roles.Values)
            {
                elem.AppendChild(r.Export(doc));
            }

            foreach (User u in Users.Values)
            {
                elem.AppendChild(u.Export(doc));
            }

            return elem;
        }

        public bool CheckPermission(string username, string perm)
        {
            User u;

            // Dictionary.TryGetValue throws ArgumentNullException for a null username rather than
            // returning false.
            if (!Users.TryGetValue(username, out u))
                return false;

            // Direct grants win before any role is consulted, and names compare exactly with
            // default string equality.
            if (u.Permissions.Contains(perm))
                return true;

            foreach (string rolename in u.Roles)
            {
                Role role;
                // A role listed on the user but absent from Roles grants nothing rather than
                // failing.
                if (!Roles.TryGetValue(rolename, out role))
                    continue;
                if (role.Permissions.Contains(perm))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Adds the per-project permissions of a new project.
        /// </summary>
        public void CreateProjectPermissions(string projectName)
        {
            foreach (Permission p in ProjectPermissions)
            {
                string name = Permission.BuildNameFromProject(projectName, p.Name);
                // Existing entries are left as they are, so calling this twice for the same
                // project adds nothing. A new entry's display name is the project name, a space,
                // then the base permission's DisplayName.
                if (!Permissions.ContainsKey(name))
                    Permissions[name] = new Permission(name, projectName + " " + p.DisplayName);
            }
        }

        /// <summary>
        /// Removes the per-project permissions of a project from the store, its roles and its users.
        /// </summary>
        public void DeleteProjectPermissions(string projectName)
        {
            foreach (Permission p in ProjectPermissions)
            {
                string name = Permission.BuildNameFromProject(projectName, p.Name);
                // Dictionary and list Remove return false for an absent name, so deleting an
                // unknown project changes nothing.
                Permissions.Remove(name);
                foreach (Role r in Roles.Values)
                    r.Permissions.Remove(name);
                foreach (User u in Users.Values)
                    u.Permissions.Remove(name);
            }
        }

        /// <summary>
        /// Renames the per-project permissions of a renamed project, in the store, its roles and its users.
        /// </summary>
        public void RenameProjectPermissions(string oldName, string newName)
        {
            foreach (Permission p in ProjectPermissions)
            {
                string oldPerm = Permission.BuildNameFromProject(oldName, p.Name);
                string newPerm = Permission.BuildNameFromProject(newName, p.Name);
                Permission perm;
                // The same Permission object is re-keyed with Name and DisplayName updated. An
                // existing entry under newPerm is overwritten.
                if (Permissions.TryGetValue(oldPerm, out perm))
                {
                    Permissions.Remove(oldPerm);
                    perm.Name = newPerm;
                    perm.DisplayName = newName + " " + p.DisplayName;
                    Permissions[newPerm] = perm;
                }
                foreach (Role r in Roles.Values)
                {
                    // The new name is added only where the old one was removed. It is appended at
                    // the end of the list, and a list already holding newPerm gets a second copy.
                    if (r.Permissions.Remove(oldPerm))
                        r.Permissions.Add(newPerm);
                }
                foreach (User u in Users.Values)
                {
                    if (u.Permissions.Remove(oldPerm))
                        u.Permissions.Add(newPerm);
                }
            }
        }
    }
}
