using System.Xml;
using System.Globalization;
using SELLELIN.valreNo.EditModel;
using log4net;
using SELLELIN.valreNo.EditModel.EvriRoUtils;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// Base of every command sent between clients and the appliance; each subclass reads itself
    /// from XML and writes itself back through Export.
    /// </summary>
    public abstract class Command : IXMLExportable
    {
        public static readonly ILog AuditLog = LogManager.GetLogger("AuditLog");
        protected static readonly ILog SystemLog = LogManager.GetLogger("SystemLog");

        private int _cmdId;
        /// <summary>
        /// System commands skip the permission check in CommandHandler.
        /// </summary>
        public bool IsSystemCommand = false;

        /// <summary>
        /// Events the appliance sends to its clients do not override this; no client may run one,
        /// so the check refuses.
        /// </summary>
        public virtual bool CheckPermissions(string username, Security.ISecurityProvider provider, Config config)
        {
            return false;
        }

        /// <summary>
        /// Commands that only the appliance carries out do not override this; run here, they
        /// answer Failure.
        /// </summary>
        public virtual CommandResponse Execute(string username, Config config)
        {
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Failure);
        }

        /// <summary>
        /// These flags are read by CommandHandler after a successful run to decide on notifying
        /// clients, saving state and exporting log settings.
        /// </summary>
        public virtual bool NotifyAllClients
        {
            get { return false; }
        }
        public virtual bool SaveState
        {
            get { return false; }
        }
        public virtual bool SaveStartStates
        {
            get { return false; }
        }
        public virtual bool ExportLogConfig
        {
            get { return false; }
        }
        public virtual bool AllowBeforeLogin
        {
            get { return false; }
        }

        public int CmdId
        {
            get { return _cmdId; }
            set { _cmdId = value; }
        }

        protected Command()
        {
        }

        protected Command(XmlElement elem)
        {
            // A missing or non-numeric CmdId attribute makes this throw, so every serialised
            // command must carry one.
            _cmdId = int.Parse(elem.GetAttribute("CmdId"), CultureInfo.InvariantCulture);
        }

        public virtual XmlElement Export(XmlDocument doc)
        {
            // Subclasses call this first and then add a Type attribute, which CommandFactory uses
            // to pick the class to build.
            XmlElement elem = doc.CreateElement("Command");
            elem.SetAttribute("CmdId", _cmdId.ToString(CultureInfo.InvariantCulture.NumberFormat));
            return elem;
        }

        public void SysAuditLog(string msg)
        {
            SystemLog.Info(msg);
            AuditLog.Info(msg);
        }

        /// <summary>
        /// Round-trips the command through XML so the copy holds only what Export writes; any other
        /// field on this instance is not carried over.
        /// </summary>
        public Command CleanCommand(ICommandFactory commandFactory)
        {
            XmlDocument commandDoc = new XmlDocument();
            XmlElement commandElem = Export(commandDoc);
            return commandFactory.CreateCommand(commandElem);        // brand new clean command instance for all clients to consume
        }
    }
}
