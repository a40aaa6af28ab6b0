/*
 * Hosts a pane for editing an ORDER BY list, where each row pairs a column name with a sort order,
 * against either a database table schema or a JSON schema. InitializeContent chooses the mode and
 * fills the grid. Rows come from the Insert button or from dragging schema items onto the grid.
 * Dropping onto a row's text overwrites rows from there, and dropping onto empty grid space
 * appends rows. OK validates the rows, raises UpdateOrderByClause with them in grid order, then
 * closes the host pane; closing the host raises OrderByClausePaneClosing. Drop handling is
 * subscribed on Loaded and removed on Unloaded, and Host must be set before OK or Cancel can close
 * the pane.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Media;

using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.Tools;
using static SELLELIN.Tools.DragDropUtility;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.ConfigTool.Layout;

using log4net;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;

namespace SELLELIN.valreNo.ConfigTool.Content
{
    /// <summary>
    /// Interaction logic for OrderByClauseContent.xaml
    /// </summary>
    public partial class OrderByClauseContent : ConfigToolContent, IPaneContent
    {
        ///////////////////////////////////////////////////////////////////
        //// DATA MEMBERS /////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////
        // Members //
        public bool UniDirectionalSorting; // sorting in this ORDER BY clause must be all "Ascending" or "Descending" (i.e. sorting is made out of a database into valreNo) 

        /// <summary>
        /// Set only in JSON mode; OpenDBSchema reads its Path when DBSchema is null.
        /// </summary>
        private UISchema uiSchema;
        /// <summary>
        /// A non-null value marks table mode. OnAllowDrop and OpenDBSchema branch on it to accept
        /// only table items or only JSON items.
        /// </summary>
        private UIDBSchema DBSchema;
        /// <summary>
        /// Table name from the table schema, used to reject drops from other tables and to build
        /// the schema path in OpenDBSchema.
        /// </summary>
        private string DBTable;

        /// <summary>
        /// Kept so the Closing subscription can be moved when Host changes, and passed to
        /// PaneManager.ClosePane on OK and Cancel.
        /// </summary>
        private ViewPane m_host;                
       
	 
		// IPaneContent implementation //
        public event EventHandler<UpdateOrderByClauseEventArgs> UpdateOrderByClause;
        /// <summary>
        /// Raised from the host's Closing event, whichever way the pane is closed.
        /// </summary>
        public event EventHandler OrderByClausePaneClosing;

        ///////////////////////////////////////////////////////////////////
        //// CREATION /////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////
        ////////////////////////////////////
        /// Constructor

        public OrderByClauseContent()
        {
            DisplayScope = ProjectType.BF_OFFLINE | ProjectType.BF_ONLINE;   
            InitializeComponent();

            // Subscribed once here, so ItemContainerGenerator_StatusChanged runs each time the
            // grid finishes generating row containers.
            this.entryGrid.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerGenerator_StatusChanged);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Only SchemaDragObj payloads reach OnCellDrop; enter and leave supply the drag cursor
            // feedback.
            TypeSpecificDropData data = new TypeSpecificDropData(OnCellDrop, typeof(SchemaDragObj));
            data.enter = OnCellEnter;
            data.leave = OnCellLeave;
            // Loaded can fire more than once for the same control, so this check keeps a second
            // subscription from being added.
            if (!AppContainer.dragDropManager.IsTypeDropSubscribed(this.entryGrid, data.dType))
            {
                AppContainer.dragDropManager.SubscribeDrop(this.entryGrid, data);
            }
            this.DBSchemaOpenButton.Focus();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removes the subscription made in Loaded; a later Loaded adds it again.
            AppContainer.dragDropManager.UnsubscribeDrop(this.entryGrid);
        }
      
        /// <summary>
        /// Once row containers exist, sets each entry's SortOrder to empty and back to its own
        /// value, so any change handling on that property runs again against the generated rows.
        /// </summary>
        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            // Other generator states return early, so the loop runs only when containers are
            // ready.
            if ((sender as ItemContainerGenerator).Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                return;

            for (int i = 0; i < entryGrid.Items.Count; ++i)
            {
                OrderByClauseEntry entry = entryGrid.Items[i] as OrderByClauseEntry;
                if (entry != null)
                {
                    string tmpOrder = entry.SortOrder;
                    entry.SortOrder = "";
                    entry.SortOrder = tmpOrder;
                }
            }
        }

        /// <summary>
        /// Call once after construction: it appends to any rows already in the grid and does not
        /// clear them. A table schema puts the pane in table mode, with DBSchema taken from the top
        /// of the schema tree; any other schema puts it in JSON mode and relabels the open button.
        /// </summary>
        public void InitializeContent(IList<OrderByClauseEntry> entries, UISchema uiSchema)
        {
            if (uiSchema is UITableSchema)
            {
                DBSchema = uiSchema.GetTop() as UIDBSchema;
                DBTable = uiSchema.Name;
            }
            else
            {
                TextBlock tb = new TextBlock();
                tb.Text = "Open JSON Schema";
                DBSchemaOpenButton.Content = tb;
                this.uiSchema = uiSchema;
                DBSchema = null;
            }

            foreach (OrderByClauseEntry orderByEntry in entries)
            {
                entryGrid.Items.Add(orderByEntry);
            }

            OpenSchemas();
        }

        /// <summary>
        /// Forwards the host pane's Closing event to OrderByClausePaneClosing subscribers.
        /// </summary>
        private void Closing(object sender, ClosingEventArgs e)
        {
            if (OrderByClausePaneClosing != null)
                OrderByClausePaneClosing(this, new EventArgs());
        }

     
		
        ///////////////////////////////////////////////////////////////////
        //// Properties ///////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////
        public ViewPane Host
        {
            get { return m_host; }
            // Detaches Closing from the previous host before attaching it to the new one, so only
            // the current host triggers OrderByClausePaneClosing.
            set
            {
                if (m_host != null && value != m_host)
                {
                    m_host.Closing -= Closing;
                }
                m_host = value;
                m_host.Closing += Closing;
            }
        }        
        /// <summary>
        /// A failed Validate keeps the pane open with its rows intact. Otherwise the grid rows are
        /// gathered into a new list in display order, and the pane closes whether or not anyone
        /// handles UpdateOrderByClause.
        /// </summary>
        private void OnOk(object sender, RoutedEventArgs e)
        {
            if (!Validate()) return;

            if (UpdateOrderByClause != null)
            {
                // create new order by clauses list
                List<OrderByClauseEntry> newEntries = new List<OrderByClauseEntry>();
                for (int i = 0; i < entryGrid.Items.Count; ++i)
                {
                    OrderByClauseEntry entry = entryGrid.Items[i] as OrderByClauseEntry;
                    if (entry != null)
                        newEntries.Add(entry);
                }

                UpdateOrderByClause(this, new UpdateOrderByClauseEventArgs(newEntries));
            }

            PaneManager.ClosePane(Host);
        }

        /// <summary>
        /// Closes without raising UpdateOrderByClause, but entry objects already changed by a drop
        /// keep those changes.
        /// </summary>
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            PaneManager.ClosePane(Host);
        }
        
        /// <summary>
        /// Checks each row in grid order and stops at the first failure, so earlier rows are
        /// validated first. With UniDirectionalSorting set, the first non-empty SortOrder fixes the
        /// direction: for Ascending, Ascending, Descending, the third row fails. The direction
        /// check runs before the empty-column check on the same row.
        /// </summary>
        private bool Validate()
        {
            string ascOrDesc = "";

            for (int i = 0; i < entryGrid.Items.Count; ++i)
            {
                OrderByClauseEntry entry = entryGrid.Items[i] as OrderByClauseEntry;
                if (entry != null)
                {
                    //// SORT ORDER in one direction (ascending or descending) only
                    if (UniDirectionalSorting)
                    {
                        if (String.IsNullOrEmpty(ascOrDesc))
                        {
                            ascOrDesc = entry.SortOrder;
                        }
                        else
                        {
                            if (ascOrDesc != entry.SortOrder)
                            {
                                AppContainer.ShowMessageBox("For the destination database sort orders must all be either ascending or descending.");
                                return false;
                            }
                        }
                    }

                    if (string.IsNullOrEmpty(entry.Column))
                    {
                        AppContainer.ShowMessageBox("Missing column definition.", "Error");
                        // Selects the offending row so the user can see which one lacks a column.
                        entryGrid.SelectedIndex = i;
                        return false;
                    }
                }
            }

            return true;
        }


        #region DragDrop
        /// <summary>
        /// Copy shows the user that a drop will be accepted here; None refuses it.
        /// </summary>
        public DragDropEffects OnCellEnter(DropArgs args)
        {
            return OnAllowDrop(args) ? DragDropEffects.Copy : DragDropEffects.None;
        }

        /// <summary>
        /// A drop is allowed only for a non-empty SchemaDragObj whose parent schema matches the
        /// mode: a table schema in table mode, a JSON schema in JSON mode. It also depends on what
        /// lies under the mouse. A row's TextBlock always accepts the drop. Empty ScrollViewer
        /// space accepts it only if every dragged item fits under the limit; with a limit of 10, 8
        /// rows plus 3 items give 11 and the drop is refused. Anything else refuses.
        /// </summary>
        private bool OnAllowDrop(DropArgs args)
        {
            // is the schema data valid ?
            SchemaDragObj dragObj = args.Data as SchemaDragObj;
            if (dragObj == null || !dragObj.Entries.Any())
                return false;

            if (DBSchema != null)
            {
                if (!(dragObj.ParentSchema is UITableSchema))
                    return false;
            }
            else
            {
                if (!(dragObj.ParentSchema is UIJSONSchema))
                    return false;
            }


            // The position is taken relative to the subscribed element, which is entryGrid, so it
            // can be hit-tested directly against the grid.
            Point mousePosition = args.GetMousePosition(args.SubscribedElement);
            HitTestResult result = VisualTreeHelper.HitTest(entryGrid, mousePosition);
            if (result.VisualHit is TextBlock)
            {
                return true;
            }
            else if (result.VisualHit is ScrollViewer)
            {
                // is there enough room for more entries ?
                if (entryGrid.Items.Count + dragObj.Entries.Count <= SystemLimits.Instance.MaxWhereAndOrderByClauses)
                    return true;

                return false;
            }
            else
            {
                // if we are inside the entry grid, but not inside one of the text boxes, do nothing
                DependencyObject textBox = result.VisualHit;
                DependencyObject item = VisualTreeHelper.GetParent(VisualTreeHelper.GetParent(textBox));
                return false;
            }
        }

        /// <summary>
        /// Leaving the grid always clears the drop effect.
        /// </summary>
        public DragDropEffects OnCellLeave(DropArgs args)
        {
            return DragDropEffects.None;
        }

        /// <summary>
        /// Re-runs OnAllowDrop because the drop can arrive without a prior enter check for the same
        /// position.
        /// </summary>
        public void OnCellDrop(DropArgs args)
        {
            if (!OnAllowDrop(args))
                return;

            SchemaDragObj dragObj = args.Data as SchemaDragObj;

            // Only table-mode drops are compared by name; a table item must come from DBTable
            // itself, not merely from the same database.
            if (dragObj.ParentSchema is UITableSchema && dragObj.ParentSchema.Name != this.DBTable)
            {
                AppContainer.ShowMessageBox("The table of the dropped data item is not the same as the table of the ORDER BY clause.\nOnly data items from table '" + DBTable + "' can be dropped in this ORDER BY clause.", "Error");
                return;
            }

            OrderByClauseEntry tmpEntry;

            Point mousePosition = args.GetMousePosition(args.SubscribedElement);
            HitTestResult result = VisualTreeHelper.HitTest(entryGrid, mousePosition);
            if (result.VisualHit is TextBlock)
            {
                // overwrite existing entry in entry at mouse point
                ListViewItem listItem = VisualUtility.FindVisualParent<ListViewItem>(result.VisualHit);
                if (listItem == null)
                    return;
                tmpEntry = listItem.DataContext as OrderByClauseEntry;
                if (tmpEntry == null)
                    return;

                // Dropped names overwrite rows starting at the target row. Items beyond the last
                // row are appended as Ascending. For example, 3 items dropped on row 4 of 5 fill
                // rows 4 and 5 and append 1 row, up to the appliance limit.
                int range = dragObj.Entries.Count;
                // Finds the target row by reference. If it is not found, destStartIndex ends at
                // Count, the overwrite loop is skipped, and every item goes to the append loop.
                int destStartIndex = 0;
                bool fIndexFound = false;
                while (!fIndexFound && destStartIndex < entryGrid.Items.Count)
                {
                    if (tmpEntry == entryGrid.Items[destStartIndex])
                        fIndexFound = true;
                    else
                        destStartIndex++;
                }

                int entryIndex = 0;
                while (destStartIndex < entryGrid.Items.Count && entryIndex < range)
                {
                    tmpEntry = entryGrid.Items[destStartIndex] as OrderByClauseEntry;
                    if (tmpEntry != null)
                    {
                        tmpEntry.Column = dragObj.Entries[entryIndex].Name;
                    }

                    destStartIndex++;
                    entryIndex++;
                }

                // if the new entries exceed the count of normal entrie... add
                while (entryIndex < range)
                {
                    // Appending stops at the limit with a message; rows already overwritten or
                    // appended stay changed.
                    if (entryGrid.Items.Count >= SystemLimits.Instance.MaxWhereAndOrderByClauses)
                    {
                        AppContainer.ShowMessageBox("Cannot add ORDER BY clause.\nOn this appliance the maximum number of ORDER BY clauses is " + SystemLimits.Instance.MaxWhereAndOrderByClauses.ToString(), "Error");
                        break;
                    }

                    // New rows default to Ascending whatever direction the existing rows use.
                    tmpEntry = new OrderByClauseEntry(dragObj.Entries[entryIndex].Name, "Ascending");
                    entryGrid.Items.Add(tmpEntry);
                    entryIndex++;
                }
            }
            else if (result.VisualHit is ScrollViewer)
            {
                // insert at end of list
                foreach (var dded in dragObj.Entries)
                {
                    tmpEntry = new OrderByClauseEntry(dded.Name, "Ascending");
                    entryGrid.Items.Add(tmpEntry);
                }
            }
        }
        #endregion DragDrop


		
        #region ORDER BY button Events //////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// With no selection the empty row goes to the end. With one selected row the new row takes
        /// that row's index and pushes the selected row down one place.
        /// </summary>
        private void OnInsertClause(object sender, RoutedEventArgs e)
        {
            // We don't allow more than the maximum which we've defined as a safety limit.
            if (entryGrid.Items.Count >= SystemLimits.Instance.MaxWhereAndOrderByClauses)
            {
                AppContainer.ShowMessageBox("Cannot add ORDER BY clause.\nOn this appliance the maximum number of ORDER BY clauses is " + SystemLimits.Instance.MaxWhereAndOrderByClauses.ToString(), "Error");
                return;
            }

            if (entryGrid.SelectedItems.Count > 1)
            {
                AppContainer.ShowMessageBox("Multiple ORDER BY clauses are selected.\nYou must select a single ORDER BY clause to insert after.", "Warning");
                return;
            }

            
            if (entryGrid.SelectedItems.Count == 0)
            {
                OrderByClauseEntry tmpOrderBy = new OrderByClauseEntry("", "Ascending");
                entryGrid.Items.Add(tmpOrderBy);
            }
            else
            {
                OrderByClauseEntry tmpOrderBy = new OrderByClauseEntry("", "Ascending");
                entryGrid.Items.Insert(entryGrid.SelectedIndex, tmpOrderBy);
            }
        }

        private void OnDeleteClause(object sender, RoutedEventArgs e)
        {
            if (entryGrid.SelectedItems.Count == 0)
            {
                AppContainer.ShowMessageBox("No ORDER BY clause is selected to delete.", "Warning");
                return;
            }

            DeleteSelectedClauses();
        }

        /// <summary>
        /// Asks first, with No as the default. The loop removes the last selected item each time,
        /// and it relies on every removal also dropping that item from SelectedItems.
        /// </summary>
        private void DeleteSelectedClauses()
        {
            if (AppContainer.ShowMessageBox("Do you wish to delete the selected ORDER BY clauses?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                return;
            
            while (entryGrid.SelectedItems.Count > 0)
            {
                entryGrid.Items.Remove(entryGrid.SelectedItems[entryGrid.SelectedItems.Count - 1]);
            }
        }
        
        /// <summary>
        /// Allows only a single selected row in a list of more than one before calling MoveUp.
        /// </summary>
        private void OnMoveUp(object sender, RoutedEventArgs e)
        {
            if (entryGrid.SelectedItems.Count == 0)
            {
                AppContainer.ShowMessageBox("No ORDER BY clause is selected to move.", "Warning");
                return;
            }

            if (entryGrid.SelectedItems.Count > 1)
            {
                AppContainer.ShowMessageBox("Multiple ORDER BY clauses are selected.\nYou must select a single ORDER BY clause to move.", "Warning");
                return;
            }

            if (entryGrid.Items.Count == 1)
            {
                AppContainer.ShowMessageBox("Only one ORDER BY clauses is defined.\nYou cannot move the ORDER By clause.", "Warning");
                return;
            }

            MoveUp();
        }

        /// <summary>
        /// Beeps instead of moving when the top row is selected. Otherwise it removes the row and
        /// reinserts it one place higher: a row at index 3 goes to index 2, stays selected and is
        /// scrolled into view.
        /// </summary>
        private void MoveUp()
        {
            if (entryGrid.SelectedIndex == 0)
            {
                SystemSounds.Beep.Play();
                return;
            }

            int prevIndex = entryGrid.SelectedIndex;
            OrderByClauseEntry entry = entryGrid.Items[prevIndex] as OrderByClauseEntry;
            if (entry != null)
            {
                entryGrid.Items.RemoveAt(prevIndex);
                entryGrid.Items.Insert(prevIndex - 1, entry);
                entryGrid.SelectedIndex = prevIndex - 1;
                entryGrid.ScrollIntoView(entry);
            }
        }

        /// <summary>
        /// Applies the same single-selection and more-than-one-row checks as OnMoveUp before
        /// calling MoveDown.
        /// </summary>
        private void OnMoveDown(object sender, RoutedEventArgs e)
        {
            if (entryGrid.SelectedItems.Count <= 0)
            {
                AppContainer.ShowMessageBox("No ORDER BY clause is selected to move.", "Warning");
                return;
            }

            if (entryGrid.SelectedItems.Count > 1)
            {
                AppContainer.ShowMessageBox("Multiple ORDER BY clauses are selected.\nYou must select a single ORDER BY clause to move.", "Warning");
                return;
            }

            if (entryGrid.Items.Count == 1)
            {
                AppContainer.ShowMessageBox("Only one ORDER BY clauses is defined.\nYou cannot move the ORDER BY clause.", "Warning");
                return;
            }

            MoveDown();
        }

        private void MoveDown()
        {
            // Beeps instead of moving when the last row is selected.
            if (entryGrid.SelectedIndex >= (entryGrid.Items.Count - 1))
            {
                SystemSounds.Beep.Play();
                return;
            }

            int prevIndex = entryGrid.SelectedIndex;
            OrderByClauseEntry entry = entryGrid.Items[prevIndex] as OrderByClauseEntry;
            if (entry != null && entryGrid.Items.Count > 1)
            {
                entryGrid.Items.RemoveAt(prevIndex);
                // After removal the count is one less. With 5 rows and index 3, 4 rows remain and
                // 3 >= 3, so the row is appended at index 4. With index 1 it is inserted at 2.
                // Both give prevIndex + 1.
                if (prevIndex >= entryGrid.Items.Count - 1)
                    entryGrid.Items.Add(entry);
                else
                    entryGrid.Items.Insert(prevIndex + 1, entry);

                entryGrid.SelectedIndex = prevIndex + 1;
                entryGrid.ScrollIntoView(entry);
            }
        }
        #endregion ORDER BY button Events


        
        /// <summary>
        /// Delete goes straight to the confirmation without the empty-selection warning; with
        /// nothing selected, confirming removes nothing.
        /// </summary>
        private void entryGrid_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                DeleteSelectedClauses();
            }
        }

        #region Schema
        private void OnOpenDBSchema(object sender, RoutedEventArgs e)
        {
            OpenDBSchema();
        }

        /// <summary>
        /// Table mode opens the database schema at its path joined to the table name with a
        /// backslash; JSON mode opens the stored JSON schema path. OnOpenDBSchema ignores the
        /// returned pane.
        /// </summary>
        private ViewPane OpenDBSchema()
        {
            if(DBSchema != null)
                return AppContainer.layout.OpenSchema(DBSchema.Path + "\\" + DBTable, SchemaType.Database, null);
            else
                return AppContainer.layout.OpenSchema(this.uiSchema.Path, SchemaType.JSON, null); 
        }

        private void OpenSchemas()
        {
        }
        #endregion


        #region ContextHelp /////////////////////////////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Shows the Order By help page, then records the access as a SYSTEM log message through
        /// the current appliance's edit handler, passing this control's Dispatcher.
        /// </summary>
        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            HelpInterface.Help.ShowContextHelp(AppContainer.configWindow, HelpInterface.ContextIDs.Order_By);

            string message = "Help Page: Order By, accessed from Order By Pane";
            LogMessageEditCommand cmd = new LogMessageEditCommand(AppContainer.Config.ConfigVersion, LogType.SYSTEM, message);
            AppContainer.CurAppliance.EditHandler.ExecuteCommand((Command)cmd, null, Dispatcher, null);
        }
        #endregion
    }
}
