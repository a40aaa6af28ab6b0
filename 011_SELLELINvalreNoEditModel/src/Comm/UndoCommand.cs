/*
 * Asks the config to undo its latest edit, carrying a config version that is round-tripped as an
 * invariant-culture attribute. Both the permission check and the undo itself are delegated to
 * Config. SaveState and NotifyAllClients report true.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.Security;
using SELLELIN.valreNo.EditModel.EditCommands;
using System.Globalization;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// UndoCommand executes all commands after the most recent EditCommand in history.  This is done atomically.
    /// </summary>
    public class UndoCommand : Command
    {
        private int configVersion;

        public override bool NotifyAllClients
        {
            get { return true; }
        }

        public override bool SaveState
        {
            get { return true; }
        }

        public int ConfigVersion
        {
            get { return configVersion; }
        }

        public UndoCommand(int configVersion)
        {
            this.configVersion = configVersion;
        }

        public UndoCommand(XmlElement elem) : base(elem)
        {
            // Invariant-culture parsing matches Export, so a version of 12 round-trips as "12"
            // whatever the server locale.
            this.configVersion = Int32.Parse(elem.GetAttribute("ConfigVersion"), CultureInfo.InvariantCulture);
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "UndoCommand");
            elem.SetAttribute("ConfigVersion", configVersion.ToString(CultureInfo.InvariantCulture.NumberFormat));
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            return config.CheckUndoPermissions(username, provider);
        }

        public override CommandResponse Execute(string username, Config config)
        {
            CommandResponse cmdResp = config.UndoCommand(username, this);
            // Config builds the response, so its CmdId is overwritten with this command's id and
            // the reply carries the id of this request.
            cmdResp.CmdId = CmdId;
            return cmdResp;
        }
    }
}
