/*
 * Carries a file name and an integer State as XML attributes and inherits the rest of its
 * behaviour from SettingsCommand. Its audit line reports a system update.
 */
using System;
using SELLELIN.valreNo.EditModel.Comm;
using System.Xml;
using SELLELIN.valreNo.EditModel.Security;
using System.Globalization;

namespace SELLELIN.valreNo.EditModel.Comm
{
    public class ExecuteSupportBundleCommand : SettingsCommand
    {
        // How much time the server waits for sending us the setutc response.
        public static readonly TimeSpan DefaultExecuteTime = TimeSpan.FromMinutes(1.5);

        public static readonly TimeSpan ReconnectTime = TimeSpan.FromMinutes(5);

        public string Filename;

        public int State;

        public ExecuteSupportBundleCommand(string filename)
        {
            this.Filename = filename;
        }

        public ExecuteSupportBundleCommand(XmlElement elem) :
            base(elem)
        {
            this.Filename = elem.GetAttribute("Filename");
            string stateString = elem.GetAttribute("State");
            // State is optional on read: an absent or empty attribute leaves it at 0, but a
            // present non-numeric value makes Int32.Parse throw.
            if (!string.IsNullOrEmpty(stateString))
            {
                this.State = Int32.Parse(stateString, CultureInfo.InvariantCulture);
            }
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement cmd = base.Export(doc);
            cmd.SetAttribute("Type", "ExecuteSupportBundleCommand");
            cmd.SetAttribute("Filename", this.Filename);
            // State is always written, so a command exported and read back keeps its State,
            // including 0.
            cmd.SetAttribute("State", this.State.ToString(CultureInfo.InvariantCulture.NumberFormat));
            return cmd;
        }

        public override string GetAuditMessage(string username)
        {
            return username + " installed a system update";
        }
    }
}
