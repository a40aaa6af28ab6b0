/*
 * Adds UI steps around editing an adapter's settings. When the edit renames the adapter and the
 * project is found, DoIt points oldSettings at the project, stops online updates under it with a
 * StopUpdateVisitor and closes its child panes before the base edit runs. UndoIt likewise closes
 * the child panes of newSettings before undoing. Both notify adapter listeners whatever status the
 * base returns.
 */
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.EditModel.Visitors;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
    class UIEditAdapterCommand : EditAdapterCommand
    {
        public UIEditAdapterCommand(Config config, string projectName, Adapter oldSettings, Adapter newSettings)
            : base(config, projectName, oldSettings, newSettings)
        {
        }

        public UIEditAdapterCommand(IConfigObjectFactory factory, XmlElement elem)
            : base(factory, elem)
        {
        }

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            // String != compares names by value, so only an actual rename (say "A1" to "A2")
            // enters this block. When the project is not found, SetAdapterProject returns false
            // and the block is skipped.
            if ((this.oldSettings.Name != this.newSettings.Name)
                && SetAdapterProject(config, this.oldSettings))
            {
                StopUpdateVisitor stopUpdates = new StopUpdateVisitor(AppContainer.onlineCommandHandler);
                this.oldSettings.accept(stopUpdates);
                AppContainer.layout.CloseChildPanes(this.oldSettings);
            }

            CommandResponse retVal = base.DoIt(username, config, redo);
            AppContainer.NotifyAdapterChanges();

            return retVal;
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            if ((this.oldSettings.Name != this.newSettings.Name)
                && SetAdapterProject(config, this.newSettings))
            {
                AppContainer.layout.CloseChildPanes(this.newSettings);
            }
            CommandResponse retVal = base.UndoIt(username, config);
            AppContainer.NotifyAdapterChanges();

            return retVal;
        }

        /// <summary>
        /// Sets adapter.Project from config.Projects by ProjectName and reports whether the lookup
        /// succeeded; on failure the adapter is left unchanged.
        /// </summary>
        private bool SetAdapterProject(Config config, Adapter adapter)
        {
            Project project;
            if (!config.Projects.TryGetValue(this.ProjectName, out project))
            {
                return false;
            }
            adapter.Project = project;

            return true;
        }
    }
}
