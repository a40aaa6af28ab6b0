using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Visitors;

namespace SELLELIN.valreNo.ConfigTool.Popups
{
    /// <summary>
    /// Message path menu. Unlike the adapter and map menus it takes no completion callback, so
    /// callers are not told when a new path is applied.
    /// </summary>
    public class NewMessagePathMenu
    {
        public NewMessagePathMenu(UIElement placementTarget, PlacementMode placementMode, double horizontalOffset, double verticalOffset)
        {
            // Check to see if we are at the limit for number of message paths
            var configCountVisitor = new ConfigObjectCountVisitor();
            AppContainer.Config.accept(configCountVisitor);
            // A path limit of N allows at most N paths to be created from here. At N the message
            // box replaces the menu.
            if (configCountVisitor.PathCount >= SystemLimits.Instance.MaxPaths)
            {
                AppContainer.ShowMessageBox("Maximum number of message paths has been reached for this appliance.\nYou cannot create a new message path.", "Error");
            }
            else
            {
                ContextMenu menu = new ContextMenu();

                foreach (MenuItem menuItem in GetMenuList())
                {
                    menu.Items.Add(menuItem);
                }

                // Add the context menu to the form's button
                menu.PlacementTarget = placementTarget;
                menu.Placement = placementMode;
                menu.HorizontalOffset = horizontalOffset;
                menu.VerticalOffset = verticalOffset;

                // Open the context menu popup
                menu.IsOpen = true;
            }
        }


        /// <summary>
        /// Retrieves the menu list (separate from the UI).
        /// </summary>
        public static IList<MenuItem> GetMenuList()
        {
            // Create the menu list
            List<MenuItem> menulist = new List<MenuItem>();

            // The same single permission check gates all six entries. Disabled items still show,
            // so users can see the options they lack rights for.
            var check = AppContainer.CheckPermission(ProjectPermission.EDIT);

            // Create a bunch of new context menu items
            MenuItem sqlInsert = new MenuItem();
            // The header says DB while the type is SQL_INSERT. The same applies to update and
            // select below.
            sqlInsert.Header = "Create New DB Insert Message Path...";
            sqlInsert.Click += OnCreateSQLInsertPath;
            sqlInsert.IsEnabled = check;
            menulist.Add(sqlInsert);

            MenuItem sqlUpdate = new MenuItem();
            sqlUpdate.Header = "Create New DB Update Message Path...";
            sqlUpdate.Click += OnCreateSQLUpdatePath;
            sqlUpdate.IsEnabled = check;
            menulist.Add(sqlUpdate);

            MenuItem sqlSelect = new MenuItem();
            sqlSelect.Header = "Create New DB Select Message Path...";
            sqlSelect.Click += OnCreateSQLSelectPath;
            sqlSelect.IsEnabled = check;
            menulist.Add(sqlSelect);

            MenuItem procedureCaller = new MenuItem();
            procedureCaller.Header = "Create New Procedure/Function Message Path...";
            procedureCaller.Click += OnCreateFunctionCallPath;
            procedureCaller.IsEnabled = check;
            menulist.Add(procedureCaller);

            MenuItem unidirectional = new MenuItem();
            unidirectional.Header = "Create New Uni-Directional Message Path...";
            unidirectional.Click += OnCreateUnidirectionalPath;
            unidirectional.IsEnabled = check;
            menulist.Add(unidirectional);

            MenuItem bidirectional = new MenuItem();
            bidirectional.Header = "Create New Bi-Directional Message Path...";
            bidirectional.Click += OnCreateBidirectionalPath;
            bidirectional.IsEnabled = check;
            menulist.Add(bidirectional);
            
            return menulist;
        }


        /// <summary>
        /// Launches a new dialog to create a new SQL message path.
        /// </summary>
        private static void OnCreateSQLInsertPath(object sender, RoutedEventArgs e)
        {
            // The handlers ignore the sender and the returned pane. There is no license check
            // here, and the count was checked only when the menu opened.
            AppContainer.layout.OpenNewMessagePathPane(MessagePathType.SQLInsert);
        }

        /// <summary>
        /// Launches a new dialog to create a new SQL message path.
        /// </summary>
        private static void OnCreateSQLUpdatePath(object sender, RoutedEventArgs e)
        {
            AppContainer.layout.OpenNewMessagePathPane(MessagePathType.SQLUpdate);
        }

        /// <summary>
        /// Launches a new dialog to create a new SQL message path.
        /// </summary>
        private static void OnCreateSQLSelectPath(object sender, RoutedEventArgs e)
        {
            AppContainer.layout.OpenNewMessagePathPane(MessagePathType.SQLSelect);
        }

        /// <summary>
        /// Launches a new dialog to create a new Function Call message path.
        /// </summary>
        private static void OnCreateFunctionCallPath(object sender, RoutedEventArgs e)
        {
            AppContainer.layout.OpenNewMessagePathPane(MessagePathType.FunctionCall);
        }

        /// <summary>
        /// Launches a new dialog to create a new uni-directional message path.
        /// </summary>
        private static void OnCreateUnidirectionalPath(object sender, RoutedEventArgs e)
        {
            AppContainer.layout.OpenNewMessagePathPane(MessagePathType.UniDirectional);
        }

        /// <summary>
        /// Launches a new dialog to create a new bi-directional message path.
        /// </summary>
        private static void OnCreateBidirectionalPath(object sender, RoutedEventArgs e)
        {
            AppContainer.layout.OpenNewMessagePathPane(MessagePathType.BiDirectional);
        }
    }
}
