/*
 * Asks the configuration to redo an edit and carries the config version the client had.
 * CheckRedoPermissions and RedoCommand on Config do the permission check and the work. Execute
 * then stamps the response it gets back with this command's CmdId. The command sets both
 * NotifyAllClients and SaveState to true.
 */
using System;
using System.Xml;

using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm
{
    public class RedoCommand : Command
    {
        public override bool NotifyAllClients 
        { 
            get 
            {
                return true;
            }
        }

        public override bool SaveState
        {
            get
            {
                return true;
            }
        }

        private int configVersion;
        public int ConfigVersion
        {
            get { return configVersion; }
        }

        public RedoCommand(int configVersion)
        {
            this.configVersion = configVersion;
        }

        public RedoCommand(XmlElement elem) : base(elem)
        {
            // The version is parsed with the invariant culture; a missing attribute is an empty
            // string and makes int.Parse throw FormatException.
            configVersion = int.Parse(elem.GetAttribute("ConfigVersion"), System.Globalization.CultureInfo.InvariantCulture);
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "RedoCommand");
            // Writing with the invariant number format keeps the sign and digits independent of
            // the machine's locale on both ends.
            elem.SetAttribute("ConfigVersion", configVersion.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            return config.CheckRedoPermissions(username, provider);
        }

        public override CommandResponse Execute(string username, Config config)
        {
            CommandResponse resp = config.RedoCommand(username, this);
            // The id from Config is overwritten so the reply carries this request's CmdId.
            resp.CmdId = CmdId;
            return resp;
        }
    }
}
