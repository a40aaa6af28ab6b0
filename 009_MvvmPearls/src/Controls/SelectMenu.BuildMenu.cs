using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace MvvmPearls.Controls
{
    public partial class SelectMenu
    {
        /// <summary>
        /// The menu Select opens: the none option first (AddNoneOption), then one item per entry of
        /// Items, then each of Groups after a separator, and the create option last
        /// (AddCreateOption). Closing it is handled by OnMenuClosed.
        /// </summary>
        private ContextMenu BuildMenu(UIElement target, PlacementMode placement)
        {
            var menu = new ContextMenu();
            menu.PlacementTarget = target;
            menu.Placement = placement;

            if (AddNoneOption)
                menu.Items.Add(GenerateNoneItem());

            if (Items != null)
            {
                foreach (var item in Items)
                    menu.Items.Add(GenerateItem(item));
            }

            if (Groups != null)
            {
                foreach (var group in Groups)
                {
                    if (menu.Items.Count > 0)
                        menu.Items.Add(new Separator());
                    foreach (var item in group)
                        menu.Items.Add(GenerateItem(item));
                }
            }

            if (AddCreateOption)
            {
                if (menu.Items.Count > 0)
                    menu.Items.Add(new Separator());
                menu.Items.Add(GenerateCreateItem());
            }

            menu.Closed += OnMenuClosed;
            return menu;
        }
    }
}
