/*
 * Lists schema macros as draggable labels in a bar with an IsOpen state. LoadSchemaMacros rebuilds
 * the labels from a collection and subscribes each one to the shared drag manager. Dragging
 * resolves a MacroEntry from the label's text, first through Macro and then through the loaded
 * collection, and finishing a drag closes the bar. Each subscription is undone in Unload or in the
 * next load.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Schemas;
using System.Windows;
using System.Windows.Controls;

namespace SELLELIN.valreNo.ConfigTool.Popups
{
    /// <summary>
    /// Interaction logic for MacroBar.xaml
    /// </summary>
    public partial class MacroBar
    {
        public MacroBar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set by the most recent LoadSchemaMacros; GetMacroEntry uses it as the fallback lookup.
        /// </summary>
        ObsConfigObjCollection<MacroEntry> schemaMacros;

        public void Unload()
        {
            if (SchemaMacros != null)
            {
                if (SchemaMacros.Children != null)
                {
                    foreach (Label label in SchemaMacros.Children)
                    {
                        AppContainer.dragDropManager.UnsubscribeDrag(label);
                    }
                }
            }
        }

        /// <summary>
        /// Drag-start callback given to SubscribeDrag; with no resolvable entry it returns false
        /// with effect None.
        /// </summary>
        private bool CreateDragData(SELLELIN.Tools.DragDropUtility.DragArgs args, out DataObject data, out DragDropEffects effects)
        {
            MacroEntry macroTemplate = GetMacroEntry(args.SubscribedElement);
            if (macroTemplate == null)
            {
                data = null;
                effects = DragDropEffects.None;
                return false;
            }

            // The data is keyed by the MacroEntry type so drop targets can fetch it by that type;
            // the effect is Copy.
            data = new DataObject(typeof(MacroEntry), macroTemplate);
            effects = DragDropEffects.Copy;
            return true;
        }

        public MacroEntry GetMacroEntry(object macroItem)
        {
            MacroEntry info = new MacroEntry();
            string macroKey = GetMacroValue(macroItem);
            // A non-null result from Macro is returned directly, so it wins over a schema macro of
            // the same name.
            info = Macro.GetMacroEntry(macroKey);
            if (info == null)
            {
                schemaMacros.TryGetValue(macroKey, out info);
            }
            return info;
        }

        public static string GetMacroValue(object macroItem)
        {
            Label item = macroItem as Label;
            // Labels are created with Content = macro.Name, so the label text is the lookup key.
            return item.Content.ToString();
        }

        public void LoadSchemaMacros(ObsConfigObjCollection<MacroEntry> macros)
        {
            // Old labels are unsubscribed before they are cleared, pairing every SubscribeDrag
            // with an UnsubscribeDrag.
            if (SchemaMacros.Children != null)
            {
                foreach (Label label in SchemaMacros.Children)
                {
                    AppContainer.dragDropManager.UnsubscribeDrag(label);
                }
                SchemaMacros.Children.Clear();

                // Stored even when null or empty, in which case the section is collapsed.
                schemaMacros = macros;
                if (macros != null && macros.Count > 0)
                {
                    foreach (MacroEntry macro in macros)
                    {
                        Label item = new Label() { Content = macro.Name, ToolTip = macro.Description };
                        AppContainer.dragDropManager.SubscribeDrag(item, CreateDragData, OnFinishDrag);
                        SchemaMacros.Children.Add(item);
                    }
                    SchemaMacros.Visibility = Visibility.Visible;
                }
                else
                {
                    SchemaMacros.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void OnFinishDrag(SELLELIN.Tools.DragDropUtility.DragArgs args, DataObject data, DragDropEffects effects)
        {
            // The bar closes after any drag, whatever its effect.
            this.IsOpen = false;
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            this.IsOpen = false;
        }
    }
}
