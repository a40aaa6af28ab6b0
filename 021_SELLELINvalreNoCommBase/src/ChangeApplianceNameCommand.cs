/*
 * Describes a settings change that sets the appliance's computer name and workgroup. It can be
 * built directly from the two values or read back from an XML element, and Export writes the same
 * two attributes plus the type tag "ChangeApplianceNameCommand", so the reader and the writer use
 * matching attribute names. It also builds the audit text naming both new values, and it reports
 * its restart requirement regardless of the config.
 */
using System;

using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.Security;

namespace SELLELIN.valreNo.CommBase
{
    public class ChangeApplianceNameCommand : SettingsCommand
    {
        public string ComputerName;
        public string Workgroup;
        public static readonly TimeSpan ExecuteTime = TimeSpan.FromMinutes(4);
        public static readonly TimeSpan ReconnectTime = TimeSpan.FromMinutes(10);
        
        public ChangeApplianceNameCommand(string computerName, string workgroup)
        {
            this.ComputerName = computerName;
            this.Workgroup = workgroup;
        }
        /// <summary>
        /// Reads the two values from the "ComputerName" and "Workgroup" attributes that Export
        /// writes.
        /// </summary>
        public ChangeApplianceNameCommand(IXmlElement elem) : base(elem)
        {
            this.ComputerName = elem.GetAttribute("ComputerName");
            this.Workgroup = elem.GetAttribute("Workgroup");
        }

        /// <summary>
        /// Returns 3 for every config; the argument is not read.
        /// </summary>
        override public int WillRequireRestart(ConfigBase config)
        {
            return 3;
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);

            elem.SetAttribute("Type", "ChangeApplianceNameCommand");
            elem.SetAttribute("ComputerName", this.ComputerName);
            elem.SetAttribute("Workgroup", this.Workgroup);

            return elem;
        }

        public override string GetAuditMessage(string username)
        {
            return username + " changed the appliance name to " +
                     this.ComputerName + " and the workgroup to " + this.Workgroup;
        }
    }
}
