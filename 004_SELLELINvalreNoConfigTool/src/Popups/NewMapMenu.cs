/*
 * Opens a context menu for creating a unidirectional map or a procedure/function map, and refuses
 * with an error when the config already holds the maximum number of maps. Each item carries the
 * caller's callback in its Tag. A click opens a mapper pane of the matching MapType, and
 * SetupCallback subscribes the callback to the pane's EditDialog. Both items are disabled without
 * edit permission. Unlike the adapter menu, the click handlers run no licence check.
 */
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.ConfigTool.Content;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Visitors;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


namespace SELLELIN.valreNo.ConfigTool.Popups
{
	public class NewMapMenu
	{
		public NewMapMenu(UIElement placementTarget, PlacementMode placementMode, double horizontalOffset, double verticalOffset, EventHandler newMapCompleteCallback)
        {
            // Check to see if we are at the limit for number of maps
            var configCountVisitor = new ConfigObjectCountVisitor();
            AppContainer.Config.accept(configCountVisitor);
            // As with adapters, the limit uses >=: with MaxMaps = 5, a fifth map can be created
            // only while the count is 4.
            if (configCountVisitor.MapCount >= SystemLimits.Instance.MaxMaps)
            {
                AppContainer.ShowMessageBox("Maximum number of maps has been reached for this appliance.\nYou cannot create a new map.", "Error");
            }
            else
            {
                ContextMenu menu = new ContextMenu();

                // A MenuItem-typed loop works here because GetMenuList returns only MenuItems,
                // with no separator.
                foreach (MenuItem menuItem in GetMenuList(newMapCompleteCallback))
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
        public static IList<MenuItem> GetMenuList(EventHandler newMapCompleteCallback)
        {
            // Create the menu list
            List<MenuItem> menulist = new List<MenuItem>();

            // Permission is read once, while the list is built, and applied to both items. A
            // permission change afterwards does not update the items of a menu that is already
            // open.
            var check = AppContainer.CheckPermission(ProjectPermission.EDIT);

            MenuItem uniMap = new MenuItem();
            uniMap.Header = "Create New Unidirectional Map...";
            uniMap.Click += OnCreateUnidirectionalMap;
            uniMap.Tag = newMapCompleteCallback;
            uniMap.IsEnabled = check;
            menulist.Add(uniMap);

            MenuItem functionMap = new MenuItem();
            functionMap.Header = "Create New Procedure/Function Map...";
            functionMap.Click += OnCreateFunctionMap;
            functionMap.Tag = newMapCompleteCallback;
            functionMap.IsEnabled = check;
            menulist.Add(functionMap);


            return menulist;
        }

        private static void OnCreateUnidirectionalMap(object sender, RoutedEventArgs e)
        {
            var pane = AppContainer.layout.OpenMapperNewPane(MapType.UNIDIRECTIONAL);
            SetupCallback(sender, pane);
        }

        private static void OnCreateFunctionMap(object sender, RoutedEventArgs e)
        {
            var pane = AppContainer.layout.OpenMapperNewPane(MapType.FUNCTION_MAP);
            SetupCallback(sender, pane);
        }

        /// <summary>
        /// This follows the same three checks as the adapter menu. When any check fails, the map
        /// pane still opens, but the callback is silently not attached.
        /// </summary>
        private static void SetupCallback(object sender, ViewPane pane)
        {
            if (sender is MenuItem menuItem)
            {
                if (menuItem.Tag is EventHandler callback)
                {
                    if (pane.Content is EditDialog dialog)
                    {
                        dialog.ChangesApplied += callback;
                    }
                }
            }
        }
    }
}
