/*
 * Stores the security model as three name-keyed dictionaries of permissions, roles and users.
 * Roles and users refer to permissions by name, and users refer to roles by name. CheckPermission
 * grants a right if the user holds it directly or through any role that still exists. The
 * management methods keep these name references consistent on rename and delete and return false
 * when they refuse a change. The JSON helpers scan a string for flat {...} objects and turn their
 * values into users, known roles or role names. GetPermissionsFromRole maps the same fixed role
 * names to Permission constants.
 */
using SELLELIN.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;

namespace SELLELIN.valreNo.CommBase.Security
{
	public class SecurityDB : IXMLExportable, ISecurityProvider
	{
		public Dictionary<string, Permission> Permissions = new Dictionary<string, Permission>();
		public Dictionary<string, Role> Roles = new Dictionary<string, Role>();
		public Dictionary<string, User> Users = new Dictionary<string, User>();

		public SecurityDB()
		{
		}

		/// <summary>
		/// Because the indexer overwrites, a later element whose name was already seen replaces the
		/// earlier one. Export writes permissions, then roles, then users.
		/// </summary>
		public SecurityDB(IXmlElement elem)
		{
			IXmlNodeList list;
			
			list = elem.SelectNodes("Permission");
			foreach (IXmlElement e in list)
			{
				Permission p = new Permission(e);
				Permissions[p.Name] = p;
			}

			list = elem.SelectNodes("Role");
			foreach (IXmlElement e in list)
			{
				Role r = new Role(e);
				Roles[r.Name] = r;
			}

			list = elem.SelectNodes("User");
			foreach (IXmlElement e in list)
			{
				User u = new User(e);
				Users[u.Name] = u;
			}
		}

		public IXmlElement Export(IXmlDocument doc)
		{
			IXmlElement elem = doc.CreateElement("SecurityDB");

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

		#region Permission Management
		/// <summary>
		/// An unknown user gets false. The user's own permissions are checked first, then each of
		/// their roles in turn, skipping role names no longer in Roles. The Permissions dictionary
		/// itself is not consulted.
		/// </summary>
		public bool CheckPermission(string username, string perm)
		{
			User u;

			if (!Users.TryGetValue(username, out u))
				return false;

			// Start with local permissions
			if (u.Permissions.Contains(perm))
				return true;

			// Add all permissions from all user roles
			foreach (string rolename in u.Roles)
			{
				Role role;
				if (!Roles.TryGetValue(rolename, out role))
					continue;
				if (role.Permissions.Contains(perm))
					return true;
			}

			return false;
		}

		// Permission Mgt
		public bool AddPermission(Permission perm)
		{
			if (Permissions.ContainsKey(perm.Name))
				return false;

			Permissions[perm.Name] = perm;
			return true;
		}
		#endregion

		#region Role Mgt
		public bool AddRole(Role role)
		{
			if (Roles.ContainsKey(role.Name))
				return false;

			Roles[role.Name] = role;
			return true;
		}

		/// <summary>
		/// Predefined roles can be renamed only with overridePredefined. Renaming to the same name
		/// is allowed and only updates the display name; any other name already in use is refused.
		/// </summary>
		public bool RenameRole(String oldName, String newName, String newDisp, bool overridePredefined)
		{
			Role r;

			if (!Roles.TryGetValue(oldName, out r))
				return false;

			if (r.IsPredefined && !overridePredefined)
				return false;

			if (newName != oldName && Roles.ContainsKey(newName))
				return false;

			// replace the dictionary key
			Roles.Remove(r.Name);
			r.Name = newName;
			r.DisplayName = newDisp;
			Roles[r.Name] = r;

			// rename the role in any users
			foreach (User user in Users.Values)
			{
				if (user.Roles.Remove(oldName))
					user.Roles.Add(newName);
			}

			return true;
		}

		/// <summary>
		/// Removes the role and every user's membership in it; a predefined role needs
		/// overridePredefined.
		/// </summary>
		public bool DeleteRole(string rolename, bool overridePredefined)
		{
			Role r;

			if (!Roles.TryGetValue(rolename, out r))
				return false;

			if (r.IsPredefined && !overridePredefined)
				return false;

			// remove the role from the roles dictonary
			Roles.Remove(rolename);

			foreach (User u in Users.Values)
			{
				u.Roles.Remove(rolename);
			}

			return true;
		}

		/// <summary>
		/// Both the permission and the role must exist, and adding a permission the role already
		/// has returns false.
		/// </summary>
		public bool AddPermissionToRole(string rolename, string permname, bool overridePredefined)
		{
			if (!Permissions.ContainsKey(permname))
				return false;

			Role r;
			if (!Roles.TryGetValue(rolename, out r))
				return false;

			if (r.IsPredefined && !overridePredefined)
				return false;

			if (r.Permissions.Contains(permname))
				return false;

			r.Permissions.Add(permname);
			return true;
		}

		public bool RemovePermissionFromRole(string rolename, string perm, bool overridePredefined)
		{
			Role r;

			if (!Roles.TryGetValue(rolename, out r))
				return false;

			if (r.IsPredefined && !overridePredefined)
				return false;

			return r.Permissions.Remove(perm);
		}
		#endregion

		#region Permission Mgt
		/// <summary>
		/// There is no predefined check here, and a permission already stored under newName is
		/// replaced by the renamed one. Every role and user holding the old name gets the new name.
		/// </summary>
		public bool RenamePermission(String oldName, String newName, String newDisp)
		{
			Permission p;

			if (!Permissions.TryGetValue(oldName, out p))
				return false;

			// handle the ID and display name
			Permissions.Remove(oldName);
			p.Name = newName;
			p.DisplayName = newDisp;
			Permissions[newName] = p;

			// Update all roles and users with the permission
			foreach (Role r in Roles.Values)
			{
				if (r.Permissions.Remove(oldName))
					r.Permissions.Add(newName);
			}

			foreach (User u in Users.Values)
			{
				if (u.Permissions.Remove(oldName))
					u.Permissions.Add(newName);
			}

			return true;
		}

		/// <summary>
		/// Removes the permission from the dictionary, every role and every user.
		/// </summary>
		public bool DeletePermission(string permname)
		{
			if (!Permissions.ContainsKey(permname))
				return false;

			// Remove from the dictionary
			Permissions.Remove(permname);

			// remove the permission from any roles
			foreach (Role r in Roles.Values)
			{
				r.Permissions.Remove(permname);
			}

			// remove the permission from any users
			foreach (User u in Users.Values)
			{
				u.Permissions.Remove(permname);
			}

			return true;
		}
		#endregion

		#region User Rights Mgt
		/// <summary>
		/// Requires an existing role and user; a role the user already has returns false.
		/// </summary>
		public bool AddRoleToUser(string username, string rolename)
		{
			if (!Roles.ContainsKey(rolename))
				return false;

			User u;
			if (!Users.TryGetValue(username, out u))
				return false;

			if (u.Roles.Contains(rolename))
				return false;

			u.Roles.Add(rolename);
			return true;
		}

		/// <summary>
		/// Does not check Roles, so a role name that has already been deleted can still be removed
		/// from the user.
		/// </summary>
		public bool RemoveRoleFromUser(string username, string rolename)
		{
			User u;

			if (!Users.TryGetValue(username, out u))
				return false;

			return u.Roles.Remove(rolename);
		}

		public bool AddPermissionToUser(string username, string permname)
		{
			if (!Permissions.ContainsKey(permname))
				return false;

			User u;
			if (!Users.TryGetValue(username, out u))
				return false;

			if (u.Permissions.Contains(permname))
				return false;

			u.Permissions.Add(permname);
			return true;
		}

		public bool RemovePermissionFromUser(string username, string perm)
		{
			User u;
			if (!Users.TryGetValue(username, out u))
				return false;

			return u.Permissions.Remove(perm);
		}
		#endregion

		#region JSON Integration
		/// <summary>
		/// Keeps parsing until a helper returns -1, which happens once no further '{' or matching
		/// '}' is found.
		/// </summary>
		public void AddUsersFromJSONString(string strJSON)
		{
			int pos = 0;
			while (pos != -1)
			{
				pos = GetNextUserFromJSON(pos, strJSON);
			}
		}

		/// <summary>
		/// Takes the text from the next '{' to the following '}' and deserializes it as string keys
		/// mapped to string values. Each value names a new user, and keys are ignored. Example:
		/// [{"a":"op1"},{"b":"op2"}] adds op1 then op2. Dictionary.Add throws ArgumentException for
		/// a name already in Users.
		/// </summary>
		private int GetNextUserFromJSON(int startPos, string strJSON)
		{
			startPos = strJSON.IndexOf('{', startPos);
			if (startPos == -1)
				return startPos;

			int endPos = strJSON.IndexOf('}', startPos);
			if (endPos == -1)
				return endPos;

			String s = strJSON.Substring(startPos, endPos - startPos + 1);

			JavaScriptSerializer jsSer = new JavaScriptSerializer();
			Dictionary<String, String> dic = jsSer.Deserialize<Dictionary<String, String>>(s);

			foreach (var keyVal in dic)
			{
				Users.Add(keyVal.Value, new User(keyVal.Value));
			}

			// Scanning resumes just after this object's closing brace.
			return endPos + 1;
		}

		/// <summary>
		/// Adds three roles with fixed permission names. Roles.Add throws if any of these names is
		/// already present.
		/// </summary>
		public void AddDefaultRoles()
		{
			// Initial Groups
			Role defaultRole = new Role("Administrators", "Administrators");
			defaultRole.Permissions.Add("AppAdmin");
			defaultRole.Permissions.Add("ITAdmin");
			defaultRole.Permissions.Add("Run");
			defaultRole.Permissions.Add("Edit");
			defaultRole.Permissions.Add("EditDevTree");
			Roles.Add("Administrators", defaultRole);

			defaultRole = new Role("IT Administrators", "IT Administrators");
			defaultRole.Permissions.Add("ITAdmin");
			Roles.Add("IT Administrators", defaultRole);

			defaultRole = new Role("OT Administrators", "OT Administrators");
			defaultRole.Permissions.Add("EditDevTree");
			Roles.Add("OT Administrators", defaultRole);
		}

		public void AddRolesFromJSONString(string strJSON)
		{
			int pos = 0;
			while (pos != -1)
			{
				pos = GetNextRoleFromJSON(pos, strJSON);
			}
		}

		/// <summary>
		/// Uses the same scanning as GetNextUserFromJSON, but only values naming one of four known
		/// roles create a role, and other values are skipped. "OPC UA Server Users" is created with
		/// no permissions.
		/// </summary>
		private int GetNextRoleFromJSON(int startPos, string strJSON)
		{
			int endPos;
			String s;

			startPos = strJSON.IndexOf('{', startPos);
			if (startPos == -1)
				return startPos;

			endPos = strJSON.IndexOf('}', startPos);
			if (endPos == -1)
				return endPos;

			s = strJSON.Substring(startPos, endPos - startPos + 1);

			JavaScriptSerializer jsSer = new JavaScriptSerializer();
			Dictionary<String, String> dic = jsSer.Deserialize<Dictionary<String, String>>(s);

			foreach (var keyVal in dic)
			{
				if (keyVal.Value == "Administrators")
				{
					// Initial Groups
					Role administratorsRole = new Role(keyVal.Value, keyVal.Value);
					administratorsRole.Permissions.Add("AppAdmin");
					administratorsRole.Permissions.Add("ITAdmin");
					administratorsRole.Permissions.Add("Run");
					administratorsRole.Permissions.Add("Edit");
					administratorsRole.Permissions.Add("EditDevTree");
					Roles.Add(keyVal.Value, administratorsRole);
				}
				else if (keyVal.Value == "IT Administrators")
				{
					Role itadministratorsRole = new Role(keyVal.Value, keyVal.Value);
					itadministratorsRole.Permissions.Add("ITAdmin");
					Roles.Add(keyVal.Value, itadministratorsRole);
				}
				else if (keyVal.Value == "OT Administrators")
				{
					Role otAdministratorsRole = new Role(keyVal.Value, keyVal.Value);
					otAdministratorsRole.Permissions.Add("EditDevTree");
					Roles.Add(keyVal.Value, otAdministratorsRole);
				}
				else if (keyVal.Value == "OPC UA Server Users")
				{
					Role opcUaServerUsersRole = new Role(keyVal.Value, keyVal.Value);
					Roles.Add(keyVal.Value, opcUaServerUsersRole);
				}
			}

			return endPos + 1;
		}

		/// <summary>
		/// Appends the recognised role names without checking Roles or the user's existing roles.
		/// </summary>
		public void AddUserRolesFromJSONString(User user, string strJSON)
		{
			List<String> roles = GetUserRolesFromJSONString(strJSON);
			foreach (String role in roles)
				user.Roles.Add(role);
		}

		public static List<string> GetUserRolesFromJSONString(string strJSON)
		{
			List<string> roles = new List<string>();

			int pos = 0;
			while (pos != -1)
			{
				pos = GetNextUserRoleFromJSON(pos, strJSON, roles);
			}

			return roles;
		}

		/// <summary>
		/// Collects only the four known role names, in the order found; a name that appears again
		/// in the JSON is added again.
		/// </summary>
		private static int GetNextUserRoleFromJSON(int startPos, string strJSON, List<string> roles)
		{
			int endPos;
			String s;

			startPos = strJSON.IndexOf('{', startPos);
			if (startPos == -1)
				return startPos;

			endPos = strJSON.IndexOf('}', startPos);
			if (endPos == -1)
				return endPos;

			s = strJSON.Substring(startPos, endPos - startPos + 1);

			JavaScriptSerializer jsSer = new JavaScriptSerializer();
			Dictionary<String, String> dic = jsSer.Deserialize<Dictionary<String, String>>(s);

			foreach (var keyVal in dic)
			{
				if (keyVal.Value == "Administrators" || keyVal.Value == "IT Administrators" ||
					keyVal.Value == "OT Administrators" || keyVal.Value == "OPC UA Server Users")
				{
					roles.Add(keyVal.Value);
				}
			}

			return endPos + 1;
		}

		/// <summary>
		/// Adds each missing Permission constant for the three administrator roles, and the
		/// Contains checks keep repeats out. Any other name, including "OPC UA Server Users", adds
		/// nothing.
		/// </summary>
		public static void GetPermissionsFromRole(string strRole, SELLELIN.Tools.Set<SELLELIN.valreNo.CommBase.Security.Permission> permissions)
		{
			if (strRole == "Administrators")
			{
				if (!permissions.Contains(Permission.ADMIN))
					permissions.Add(Permission.ADMIN);
				if (!permissions.Contains(Permission.ITADMIN))
					permissions.Add(Permission.ITADMIN);
				if (!permissions.Contains(Permission.RUN))
					permissions.Add(Permission.RUN);
				if (!permissions.Contains(Permission.EDIT))
					permissions.Add(Permission.EDIT);
				if (!permissions.Contains(Permission.EDIT_DEVTREE))
					permissions.Add(Permission.EDIT_DEVTREE);
			}
			else if (strRole == "IT Administrators")
			{
				if (!permissions.Contains(Permission.ITADMIN))
					permissions.Add(Permission.ITADMIN);
			}
			else if (strRole == "OT Administrators")
			{
				if (!permissions.Contains(Permission.EDIT_DEVTREE))
					permissions.Add(Permission.EDIT_DEVTREE);
			}
		}
		#endregion
	}
}
