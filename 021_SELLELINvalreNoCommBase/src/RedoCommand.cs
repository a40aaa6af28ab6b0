/*
 * Serializable command that asks the configuration to redo, carrying the config version it
 * targets. It derives from Command, not UndoableCommand, so it has no undo of its own. Execute
 * hands itself to ConfigBase.RedoCommand and copies its own CmdId onto the response, and
 * permission checks go to ConfigBase.CheckRedoPermissions.
 */
using System;
using System.Globalization;

using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    public class RedoCommand : Command
    {
        private int configVersion;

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

        public int ConfigVersion
        {
            get
            {
                return configVersion;
            }
        }

        public RedoCommand(int configVersion)
            :base()
        {
            this.configVersion = configVersion;
        }

        public RedoCommand(IXmlElement elem)
            : base(elem)
        {
            // int.Parse with invariant culture throws if ConfigVersion is missing or not an
            // integer; Export writes it the same way, so the round trip doesn't depend on culture.
            this.configVersion = int.Parse(elem.GetAttribute("ConfigVersion"), CultureInfo.InvariantCulture);
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "RedoCommand");
            elem.SetAttribute("ConfigVersion", configVersion.ToString(CultureInfo.InvariantCulture.NumberFormat));

            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            return cfg.CheckRedoPermissions(username, provider);
        }

        public override CommandResponse Execute(string username, ConfigBase cfg)
        {
            CommandResponse rsp = cfg.RedoCommand(username, this);
            rsp.CmdId = this.CmdId;
            return rsp;
        }
    }
}
