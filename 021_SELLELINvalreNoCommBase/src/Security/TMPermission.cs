using System;
using System.Collections.Generic;

namespace SELLELIN.valreNo.CommBase.Security
{
    /// <summary>
    /// TMPermission defines project-specific permissions.  Permissions are used to
    /// regulate the types of commands that can be sent by a user.
    /// </summary>
    public class TMPermission
    {
        /// <summary>
        /// Create the name of a list from a full path and the
        /// name of a list collection.  For example, the name
        /// of the Scenarios LCO under \root\demo is root:Scenarios
        /// </summary>
        /// <param name="path">the path to the LCO parent element</param>
        /// <param name="name">the name of the LCO</param>
        /// <returns>the name of the LCO from the path and name.</returns>
        public static string BuildName(string path, string name)
        {
            // A path without backslashes is used as the project name itself. For example, "demo"
            // with "Scenarios" gives "demo:Scenarios".
            if (path.IndexOf('\\') == -1)
            {
                return path + ':' + name;
            }
            else
            {
                string[] parts = path.Split('\\');
                // For "\root\demo", Split gives "", "root", "demo", so the result is
                // "root:Scenarios". A path whose only backslash is the last character makes
                // parts[1] empty.
                string projectName = parts[1];   // parts[0] should be ""

                return projectName + ':' + name;
            }
        }

        public static string BuildNameFromProject(string projectName, string p)
        {
            return projectName + ':' + p;
        }

        /// <summary>
        /// Get the permission for a project.  For example, to check DEMO:List add 
        /// all of the flight plans, you might use
        /// CheckPermissions(username, TMPermission.BuildName("DEMO", TMPermission.EDIT))
        /// </summary>
        /// <param name="projectName">the name of the project (see Project.Name)</param>
        /// <param name="p">the permission (usually a TMPermission constant)</param>
        /// <returns>the permission for the project and TMPermission</returns>
        public static string BuildName(string projectName, Permission p)
        {
            // The result is the project and the permission name joined by a colon, such as
            // "DEMO:Open".
            return projectName + ':' + p.Name;
        }

        /// <summary>
        /// The OPEN permission indicates that the user can
        /// open the (GUI) window for a given resource.
        /// </summary>
        public static readonly Permission OPEN = new Permission("Open", "Open");
    }
}
