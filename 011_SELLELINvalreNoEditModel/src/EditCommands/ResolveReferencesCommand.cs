/*
 * Runs config.ResolveReferences as a command step, either on do or on undo. The executeOnUndo
 * flag, set at construction or read from XML, decides which direction does the work. The other
 * direction only returns Success. Virtual BF hooks run after resolving and supply the response;
 * here they return Success.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.EditCommands
{
    public class ResolveReferencesCommand : EditCommand
    {
        #region Private members

        private bool executeOnUndo;

        #endregion

        #region Public properties

        public bool ExecuteOnUndo
        {
            get { return executeOnUndo; }
        }

        #endregion

        #region Constructors

        public ResolveReferencesCommand(int configVersion, bool executeOnUndo)
            : base(configVersion)
        {
            this.executeOnUndo = executeOnUndo;
        }

        public ResolveReferencesCommand(XmlElement elem)
            : base(elem)
        {
            // Export writes True or False, which Boolean.Parse accepts. A missing attribute makes
            // Boolean.Parse throw.
            executeOnUndo = Boolean.Parse(elem.GetAttribute("ExecuteOnUndo"));
        }

        #endregion

        #region Public functions

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "ResolveReferencesCommand");
            elem.SetAttribute("ExecuteOnUndo", executeOnUndo.ToString());
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            return true;
        }

        #endregion

        #region Protected functions

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            // When executeOnUndo is false, doing resolves references and returns BFDoIt's
            // response, and UndoIt does nothing.
            if (!executeOnUndo)
            {
                config.ResolveReferences();
                return BFDoIt(config);
            }

            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            // When executeOnUndo is true, only undo resolves references, and BFUndoIt's response
            // is returned.
            if (executeOnUndo)
            {
                config.ResolveReferences();
                return BFUndoIt(config);
            }
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        /// <summary>
        /// Overridable step run after references are resolved on do; returning a non-success
        /// response from an override becomes the command's result.
        /// </summary>
        protected virtual CommandResponse BFDoIt(Config config)
        {
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        protected virtual CommandResponse BFUndoIt(Config config)
        {
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        #endregion
    }
}
