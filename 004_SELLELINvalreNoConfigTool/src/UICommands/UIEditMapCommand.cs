/*
 * Refreshes every open map editor showing the affected map after a map edit or its undo. The new
 * settings are used on do and the old on undo, and the refresh runs whatever status the base
 * command returned.
 */
using System.Collections.Generic;
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.ConfigTool.Content;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.EditModel.EditCommands;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
    class UIEditMapCommand : EditMapCommand
    {
        public UIEditMapCommand(IConfigObjectFactory factory, XmlElement elem)
            : base(factory, elem)
        {
        }

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            CommandResponse response = base.DoIt(username, config, redo);
            UpdateViews(NewSettings);
            return response;
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            CommandResponse response = base.UndoIt(username, config);
            UpdateViews(OldSettings);
            return response;
        }

        /// <summary>
        /// Builds the pane key path: a map with no Project is a template keyed under the current
        /// project, so project "Plant" and map "M1" give "\Plant\M1"; otherwise the map's own Path
        /// is used.
        /// </summary>
        private void UpdateViews(Map map)
        {
            string path;
            if (map.Project == null)
            {
                // adding or deleting a template
                path = string.Format ("\\{0}\\{1}", AppContainer.Project.Name, map.Name);
            }
            else
                path = map.Path;  // adding, deleting, or editing a static map

            // Panes are matched by EditDialog type plus a key joining MapEditContent's
            // assembly-qualified name with the path; when none match, nothing happens.
            IList<ViewPane> panes = AppContainer.layout.FindPanes (typeof(EditDialog), EditDialog.CreateKeyContent(typeof(MapEditContent).AssemblyQualifiedName, path));
            if (panes != null && panes.Count > 0)
            {
                foreach (ViewPane pane in panes)
                {
                    EditDialog dlc = pane.Content as EditDialog;
                    MapEditContent content = dlc.EditableContent as MapEditContent;
                    content.RefreshContents();
                }
            }
        }
    }
}
