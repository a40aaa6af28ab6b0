/*
 * Base for commands that can be undone, recording the config version the command applied to. It
 * writes that version as an invariant-culture ConfigVersion attribute and reads it back in the XML
 * constructor. Subclasses must implement Undo. Redo by default simply runs Execute again;
 * EditCommand overrides it to take locks and stop and clear lists first.
 */
using System.Globalization;

using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>
    /// Base class for all Undo able commands
    /// </summary>
    public abstract class UndoableCommand : Command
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

        /// <summary>
        /// Config version that the command applied to
        /// </summary>
        private int configVersion;
        public int ConfigVersion
        {
            get
            {
                return configVersion;
            }
            set
            {
                this.configVersion = value;
            }
        }

        public UndoableCommand(int configVersion) : base()
        {
            this.configVersion = configVersion;
        }

        public UndoableCommand(IXmlElement elem)
            : base(elem)
        {
            this.configVersion = int.Parse(elem.GetAttribute("ConfigVersion"), CultureInfo.InvariantCulture);
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("ConfigVersion", configVersion.ToString(CultureInfo.InvariantCulture.NumberFormat));
            return elem;
        }

        /// <summary>
        /// Each subclass supplies the reversal itself; nothing here checks that ConfigVersion still
        /// matches the current configuration.
        /// </summary>
        public abstract CommandResponse Undo(string username, ConfigBase cfg);

        public virtual CommandResponse Redo(string username, ConfigBase cfg)
        {
            return Execute(username, cfg);
        }
    }
}
