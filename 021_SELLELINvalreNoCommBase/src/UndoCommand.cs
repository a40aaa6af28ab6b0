/*
 * Defines two small commands. UndoCommand asks the config to undo work up to a stored config
 * version. It writes that version as an invariant-culture integer attribute, is announced to all
 * clients, sets SaveState, and hands both its permission check and its execution to the config.
 * ListRestorePointsCommand carries no data and requires ADMIN.
 */
using System;
using System.Globalization;

namespace SELLELIN.valreNo.CommBase
{
    public class UndoCommand : Command
    {
        private int configVersion;

        public override bool NotifyAllClients { get { return true; } }
        public override bool SaveState { get { return true; } }
        public int ConfigVersion { get { return configVersion; } }

        public UndoCommand(int configVersion)
        {
            this.configVersion = configVersion;
        }

        public UndoCommand(SELLELIN.Tools.IXmlElement elem)
            : base(elem)
        {
            // Invariant culture on both parse and export means a version such as 1234 round-trips
            // the same way on any locale. A missing or non-numeric attribute makes Int32.Parse
            // throw.
            this.configVersion = Int32.Parse(elem.GetAttribute("ConfigVersion"), CultureInfo.InvariantCulture);
        }

        public override SELLELIN.Tools.IXmlElement Export(SELLELIN.Tools.IXmlDocument doc)
        {
            SELLELIN.Tools.IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "UndoCommand");
            elem.SetAttribute("ConfigVersion", configVersion.ToString(CultureInfo.InvariantCulture.NumberFormat));
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            // Who may undo is decided by the config, not by a fixed permission.
            return cfg.CheckUndoPermissions(username, provider);
        }

        public override CommandResponse Execute(string username, ConfigBase cfg)
        {
            CommandResponse response = cfg.UndoCommand(username, this);
            // The response comes from the config's undo logic and may carry another id, so it is
            // stamped with this command's id before it is returned.
            response.CmdId = this.CmdId;    // reset for the client to track it
            return response;
        }
    }

    public class ListRestorePointsCommand : Command
    {
        public ListRestorePointsCommand()
        {
        }

        public  ListRestorePointsCommand(SELLELIN.Tools.IXmlElement elem)
            : base(elem)
        {
        }

        public override SELLELIN.Tools.IXmlElement Export(SELLELIN.Tools.IXmlDocument doc)
        {
            SELLELIN.Tools.IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "ListRestorePointsCommand");
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            // Listing restore points requires ADMIN, unlike UndoCommand, whose check is left to
            // the config.
            return provider.CheckPermission(username, Security.Permission.ADMIN.Name);
        }
    }
}
