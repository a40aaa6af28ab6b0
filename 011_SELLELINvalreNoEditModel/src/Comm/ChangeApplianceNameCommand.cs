/*
 * Carries a new computer name and workgroup as a settings command that only ADMIN holders may
 * issue, and writes an audit line naming both. Every character outside ASCII letters and digits is
 * stripped from the computer name, whether the command is built in code or from XML.
 */
using SELLELIN.valreNo.EditModel.Security;

using System;
using System.Text.RegularExpressions;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Comm
{
    public class ChangeApplianceNameCommand : SettingsCommand
    {
        public static readonly TimeSpan ExecuteTime = TimeSpan.FromSeconds(15);
        public static readonly TimeSpan ReconnectTime = TimeSpan.FromMinutes(10);

        public readonly string ComputerName;
        public readonly string Workgroup;

        public ChangeApplianceNameCommand(string computerName, string workgroup)
        {
            this.ComputerName = SanitizeName(computerName);
            this.Workgroup = workgroup;
        }

        public ChangeApplianceNameCommand(XmlElement elem) : base(elem)
        {
            this.ComputerName = SanitizeName(elem.GetAttribute("ComputerName"));
            this.Workgroup = elem.GetAttribute("Workgroup");
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "ChangeApplianceNameCommand");

            elem.SetAttribute("ComputerName", this.ComputerName);
            elem.SetAttribute("Workgroup", this.Workgroup);

            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            return provider.CheckPermission(username, Permission.ADMIN.Name);
        }

        public override string GetAuditMessage(string username)
        {
            return username + " changed the appliance name to " + this.ComputerName + " and the workgroup to " + this.Workgroup;
        }
        
        /// <summary>
        /// Removes every run of characters outside A-Z, a-z and 0-9 and logs one warning. For
        /// example, "app-box_01" becomes "appbox01" and "--" becomes an empty string. Workgroup
        /// never passes through this method.
        /// </summary>
        public string SanitizeName(string newName)
        {
            string invalidCharsRegex = "[^A-Za-z0-9]+";
            // A null name makes Regex.IsMatch throw ArgumentNullException. A missing XML attribute
            // gives an empty string, which passes through unchanged.
            if (Regex.IsMatch(newName, invalidCharsRegex))
            {
                newName = Regex.Replace(newName, invalidCharsRegex, "");
                Command.SystemLog.Warn("Invalid characters detected in host name. Only alphanumeric characters are allowed. The illegal characters have been removed.");
            }
            return newName;
        }
    }
}
