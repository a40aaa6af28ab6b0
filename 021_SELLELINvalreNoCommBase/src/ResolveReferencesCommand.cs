/*
 * An edit command that runs the configuration's ResolveReferences in one direction only: on do
 * when executeOnUndo is false, on undo when it is true. The other direction does nothing and
 * reports success. Subclasses add their own work in BFDoIt or BFUndoIt, which run just after
 * resolution in the matching direction.
 */
using System;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>
    /// Command which calls the configuratin's ResolveReferences method.
    /// </summary>
    public class ResolveReferencesCommand : EditCommand
    {
        /// <summary>
        /// Set once at construction and saved as the ExecuteOnUndo attribute. It decides whether
        /// DoIt or UndoIt performs the resolution.
        /// </summary>
        private bool executeOnUndo;

        public bool ExecuteOnUndo { get { return executeOnUndo; } }

        public ResolveReferencesCommand(int configVersion, bool executeOnUndo)
            : base(configVersion)
        {
            this.executeOnUndo = executeOnUndo;
        }

        public ResolveReferencesCommand(IXmlElement elem)
            : base(elem)
        {
            // Export writes bool.ToString, "True" or "False", which bool.Parse reads back. Any
            // other text makes this constructor throw.
            executeOnUndo = bool.Parse(elem.GetAttribute("ExecuteOnUndo"));
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "ResolveReferencesCommand");
            elem.SetAttribute("ExecuteOnUndo", executeOnUndo.ToString());
            return elem;
        }

        /// <summary>
        /// Any user may run this command, because no permission check is made.
        /// </summary>
        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            return true;
        }

        protected override CommandResponse DoIt(string username, ConfigBase cfg, bool redo)
        {
            // When executeOnUndo is true, redo also skips resolution.
            if (!executeOnUndo)
            {
                cfg.ResolveReferences();
                return BFDoIt(cfg);
            }
            else
                return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.Success);
        }

        /// <summary>
        /// Mirrors DoIt, so a pair of these commands with opposite flags can resolve references on
        /// both do and undo.
        /// </summary>
        protected override CommandResponse UndoIt(string username, ConfigBase cfg)
        {
            if (executeOnUndo)
            {
                cfg.ResolveReferences();
                return BFUndoIt(cfg);
            }
            else
                return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.Success);
        }

        /// <summary>
        /// Method for derived classes to add their own code to the BF
        /// configuration.  this method gets called whenever the configuration
        /// is resolved.
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        protected virtual CommandResponse BFDoIt(ConfigBase config)
        {
            return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.Success);
        }

        protected virtual CommandResponse BFUndoIt(ConfigBase config)
        {
            return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
