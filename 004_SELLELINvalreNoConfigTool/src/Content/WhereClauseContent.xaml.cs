/*
 * Edits a query's WHERE clause as an ordered list of rows, each holding a conjunction, a column,
 * an operator and an expression, shown in the entryGrid list. InitializeContent loads the starting
 * rows and picks the mode: database-table mode when a table schema is given, otherwise JSON mode
 * with DBSchema left null. The user then changes rows through the buttons, the Delete key, the
 * constant popup, or by dragging schema items onto the grid. Items from the matching table or JSON
 * schema become columns, and automation schema items become expressions. OK runs Validate, raises
 * UpdateWhereClause with the rows in grid order and closes the host pane. Throughout, the row
 * count is capped by SystemLimits and the FirstClause flag is kept on row 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Media;
using System.Windows.Documents;
using System.Resources;

using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.Tools;
using static SELLELIN.Tools.DragDropUtility;
using SELLELIN.valreNo.ConfigTool.Popups;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.UISchemas;


namespace SELLELIN.valreNo.ConfigTool.Content
{
	/// <summary>
	/// Interaction logic for WhereClauseContent.xaml
	/// </summary>
	public partial class WhereClauseContent : ConfigToolContent, IPaneContent
    {
        /// <summary>
        /// The schema passed to InitializeContent, stored only in JSON mode; OpenDBSchema reads it
        /// only when DBSchema is null.
        /// </summary>
        private UISchema uiSchema;
        /// <summary>
        /// The top-level database schema in table mode, or null in JSON mode; many branches below
        /// test this field to tell the two modes apart.
        /// </summary>
        private UIDBSchema DBSchema;

        /// <summary>
        /// Name of the table this clause filters, set only in table mode; drops from any other
        /// table are refused in OnCellDrop.
        /// </summary>
        private string DBTable;

        private ViewPane m_host;

        /// <summary>
        /// Raised by OnOk with the validated rows; if nothing is subscribed, OK still closes the
        /// pane but the edits go nowhere.
        /// </summary>
        public event EventHandler<UpdateWhereClauseEventArgs> UpdateWhereClause;
        /// <summary>
        /// Forwarded from the host pane's Closing event, so listeners hear about every close of the
        /// hosting ViewPane.
        /// </summary>
        public event EventHandler WhereClausePaneClosing;

        public WhereClauseContent()
        {
            DisplayScope = Layout.ProjectType.BF_ONLINE | Layout.ProjectType.BF_OFFLINE;

            InitializeComponent();
			// Re-applies each row's operator and conjunction once the grid has built row
			// containers for its items; see ItemContainerGenerator_StatusChanged.
			entryGrid.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerGenerator_StatusChanged);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Only SchemaDragObj payloads reach these handlers; OnCellEnter decides the drag
            // cursor and OnCellDrop repeats the same checks before changing anything.
            TypeSpecificDropData tsdd = new TypeSpecificDropData(OnCellDrop, typeof(SchemaDragObj));
            tsdd.enter = OnCellEnter;
            tsdd.leave = OnCellLeave;
            // Loaded can fire more than once for the same control, so the check keeps the grid
            // from being subscribed to the same drop type twice.
            if (!AppContainer.dragDropManager.IsTypeDropSubscribed(entryGrid, tsdd.dType))
            {
                AppContainer.dragDropManager.SubscribeDrop(entryGrid, tsdd);
            }

            OpenExpressionSchemaButton.Focus();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Paired with the subscription in UserControl_Loaded, so a later Loaded subscribes
            // afresh.
            AppContainer.dragDropManager.UnsubscribeDrop(entryGrid);
        }

		void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
		{
			ItemContainerGenerator generator = sender as ItemContainerGenerator;
			// Runs only after the row containers exist, so the bound controls in each row are
			// there to receive the values.
			if (generator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
			{
                for (int i=0; i<entryGrid.Items.Count; i++)
                {
                    WhereClauseEntry entry = entryGrid.Items[i] as WhereClauseEntry;
                    if (entry != null)
                    {
                        // Setting each property to an empty string and then back to its old value
                        // makes the setter run twice with a change. If the setters raise change
                        // notification, bound combo boxes re-read a value that the final
                        // assignment leaves as it was.
                        string s = entry.Conj;
                        entry.Conj = "";
                        entry.Conj = s;
                        s = entry.Op;
                        entry.Op = "";
                        entry.Op = s;
                    }
                }
			}
		}

        /// <summary>
        /// Call this once, before the pane is used; it must run before any drop, because
        /// OnAllowDrop and OnCellDrop read the mode it sets.
        /// </summary>
        public void InitializeContent(IList<WhereClauseEntry> entries, UISchema uiSchema)
        {
            if (uiSchema is UITableSchema)
            {
                // A table schema puts the pane in table mode, and DBTable records which table's
                // columns may be dropped.
                DBSchema = uiSchema.GetTop() as UIDBSchema;
                DBTable = uiSchema.Name;
            }
            else
            {
                // In JSON mode the schema button is relabelled, and OpComboBox_Loaded later
                // narrows the operator list.
                TextBlock tb = new TextBlock();
                tb.Text = "Open JSON Schema";
                DBSchemaOpenButton.Content = tb;
                this.uiSchema = uiSchema;
                DBSchema = null;
            }

            // Rows are added in list order, and their FirstClause flags are taken as given rather
            // than recomputed.
            foreach (WhereClauseEntry entry in entries)
                entryGrid.Items.Add(entry);

            OpenSchemas();
        }

		private void Closing(object sender, ClosingEventArgs e)
		{
			if (WhereClausePaneClosing != null)
				WhereClausePaneClosing(this, new EventArgs());
		}
		
		/// <summary>
		/// Setting a new host moves the Closing subscription from the old pane to the new one, so
		/// only the current host's closing reaches WhereClausePaneClosing.
		/// </summary>
		public ViewPane Host
        {
            get { return m_host; }

            set
            {
                if (m_host != null && value != m_host)
                    m_host.Closing -= Closing;

                m_host = value;
                m_host.Closing += Closing;
            }
        }

        /// <summary>
        /// Nothing is sent or closed when validation fails; the message box and row selection from
        /// Validate leave the user on the offending row.
        /// </summary>
        private void OnOk(object sender, RoutedEventArgs e)
        {
            if (!Validate())
                return;

            if (UpdateWhereClause != null)
            {
                // The rows are copied into a new list in grid order, and each row keeps its
                // FirstClause and conjunction as they stand.
                List<WhereClauseEntry> entries = new List<WhereClauseEntry>();
                for (int i = 0; i < entryGrid.Items.Count; i++)
                {
                    WhereClauseEntry entry = entryGrid.Items[i] as WhereClauseEntry;
                    if (entry != null)
                        entries.Add(entry);
                }

                UpdateWhereClause(this, new UpdateWhereClauseEventArgs(entries));
            }

            Layout.PaneManager.ClosePane(Host);
        }

        /// <summary>
        /// Closing without raising UpdateWhereClause leaves the caller's clause as it was, but rows
        /// edited in place are shared objects and keep their changes.
        /// </summary>
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            Layout.PaneManager.ClosePane(Host);
        }

        /// <summary>
        /// Checks rows top to bottom and stops at the first failure, selecting that row. Operators
        /// containing "IS" skip every expression check. For example "=" with an empty expression
        /// fails, while "IS NULL" with an empty expression passes.
        /// </summary>
        private bool Validate()
        {
            int i;
            WhereClauseEntry entry;
            string err = null;
            for (i = 0; i < entryGrid.Items.Count; i++)
            {
                entry = entryGrid.Items[i] as WhereClauseEntry;
                if (entry != null)
                {
                    if (String.IsNullOrEmpty(entry.Column))
                    {
                        AppContainer.ShowMessageBox("Missing column definition.", "Error");
                        entryGrid.SelectedIndex = i;
                        return false;
                    }
                    if (entry.Op.IndexOf("IS") == -1)
                    {
                        if (String.IsNullOrEmpty(entry.Expression))
                        {
                            AppContainer.ShowMessageBox("Missing expression.", "Error");
                            entryGrid.SelectedIndex = i;
                            return false;
                        }

                        // Constant expressions are typed text, so only column-to-column or
                        // column-to-automation comparisons go through the type conversion check.
                        if (!entry.ConstExpression)
                        {
                            // ColumnType is set only when a column is dropped in, so a typed-in or
                            // loaded column without a type cannot be checked.
                            if (entry.ColumnType == null)
                            {
                                AppContainer.ShowMessageBox("Column type has been lost. Please drop column into Where clause again.\n", "Error");
                                return false;
                            }
                            if (Util.CanConvert(entry.ColumnType, entry.ExpressionType, out err) == ConversionType.Illegal)
                            {
                                AppContainer.ShowMessageBox("Invalid comparison. Data types of column and expression are not compatible.\n" + err, "Error");
                                entryGrid.SelectedIndex = i;
                                return false;
                            }
                        }
                    }
                }
            }

            return true;
        }


		/// <summary>
		/// Returns Copy to show the drop is accepted at the pointer position and None to show it is
		/// refused.
		/// </summary>
		public DragDropEffects OnCellEnter(DropArgs args)
		{
            if (OnAllowDrop(args))
				return DragDropEffects.Copy;
			return DragDropEffects.None;
		}

        /// <summary>
        /// Decides whether the dragged items may land at the current pointer spot, in three steps.
        /// First the source schema is checked against the pane's mode, then automation items are
        /// checked for scalar types, and last the hit-tested position is checked.
        /// </summary>
        private bool OnAllowDrop(DropArgs args)
        {
            SchemaDragObj sdo = (args.Data as SchemaDragObj);
            if (sdo == null || !sdo.Entries.Any())
                return false;

            // Table mode accepts table or automation items and JSON mode accepts JSON or
            // automation items; a table item in JSON mode, or the reverse, is refused here.
            if (DBSchema != null)
            {
                if (!(sdo.ParentSchema is UITableSchema) && !(sdo.ParentSchema is UIAutomationSchema))
                    return false;
            }
            else if (!(sdo.ParentSchema is UIJSONSchema) && !(sdo.ParentSchema is UIAutomationSchema))
                return false;

            if (sdo.ParentSchema is UIAutomationSchema)
            {
                // Any struct or array item in the dragged set refuses the whole drag, since one
                // expression can hold only a scalar.
                foreach (SchemaEntry se in sdo.Entries)
                {
                    if (se.Type.BaseType == Config.BaseType.STRUCT)
                        return false;

                    if (se.Type.ArrayDims != null)
                        return false;
                }
            }

			Point pos = args.GetMousePosition(args.SubscribedElement);
			HitTestResult res = VisualTreeHelper.HitTest(entryGrid, pos);

			// A TextBlock hit means the pointer is over a cell inside a row. j is the index of
			// that cell's container among its siblings, which is 1 for the column cell and 3 for
			// the expression cell.
			if (res.VisualHit is TextBlock)
			{//over a clause
                DependencyObject itemParent = VisualTreeHelper.GetParent(res.VisualHit);
                DependencyObject itemGrandParent = VisualTreeHelper.GetParent(itemParent);

                int j = -1;
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(itemGrandParent); i++)
                {
                    if (VisualTreeHelper.GetChild(itemGrandParent, i) == itemParent)
                    {
                        j = i;
                        break;
                    }
                }

                // The && pairs bind before ||, so this reads as (table mode and a database entry)
                // or (JSON mode and a JSON entry). Column items are accepted only over the column
                // cell, and each other item is judged by the expression-cell rules below.
                if (DBSchema != null && sdo.Entries[0] is DBSchemaEntry || 
                    DBSchema == null && sdo.Entries[0] is JSONSchemaEntry)
                    return j == 1;   // Over the column part of the where clause

                if (j != 3)     // Over the right-hand side of the where clause.
                    return false;
			
                WhereClauseEntry w = VisualUtility.FindVisualParent<ListViewItem>(res.VisualHit)?.DataContext as WhereClauseEntry;
                if (w == null)
                    return false;

                // Rows using the null-test operators have no expression to fill, so dropping an
                // expression there is refused.
                if (w.Op == "IS NULL" || w.Op == "IS NOT NULL")
                    return false;

                return true;
            }

        	// A ScrollViewer hit means empty space below the rows, where every dragged item
        	// becomes a new row. The whole drag is accepted only if all of them fit. For example,
        	// with a limit of 8 and 6 rows, 2 items are accepted and 3 are refused.
        	if (res.VisualHit is ScrollViewer)
            {//below all clauses
                if (entryGrid.Items.Count + sdo.Entries.Count <= SystemLimits.Instance.MaxWhereAndOrderByClauses)
                    return true;

                return false;
            }
			else
			{
                if (VisualTreeHelper.GetParent(VisualTreeHelper.GetParent(res.VisualHit)) is ListViewItem)
                    return false;   // Somewhere ON a where clause, but not over any items we recognise.

                return false;
			}
        }

		public DragDropEffects OnCellLeave(DropArgs args)
		{
			return DragDropEffects.None;
		}

		/// <summary>
		/// Re-runs OnAllowDrop because a drop can arrive at a spot where the last enter check did
		/// not run.
		/// </summary>
		public void OnCellDrop(DropArgs args)
		{
            if (!OnAllowDrop(args))
                return;

			SchemaDragObj sdo = (args.Data as SchemaDragObj);

            // Only table items carry a table name to compare, so automation and JSON items pass
            // this check.
            if (sdo.ParentSchema is UITableSchema && sdo.ParentSchema.Name != DBTable)
            {
                AppContainer.ShowMessageBox("The table of the dropped data item is not the same as the table of the WHERE clause.\nOnly data items from table '" + DBTable + "' can be dropped in this WHERE clause.", "Error");
                return;
            }

            Point pos = args.GetMousePosition(args.SubscribedElement);
            HitTestResult res = VisualTreeHelper.HitTest(entryGrid, pos);

			if (res.VisualHit is TextBlock)
			{//over a clause
				WhereClauseEntry entry = VisualUtility.FindVisualParent<ListViewItem>(res.VisualHit)?.DataContext as WhereClauseEntry;
                if (entry == null)
					return;

                int n = sdo.Entries.Count;
                int i = 0;
                bool bFound = false;
                // Finds the index of the row under the pointer by reference; if it is not found, i
                // ends at Items.Count and no existing row is filled.
                while (!bFound && i < entryGrid.Items.Count)
                {//look for clause where the node was dropped in our list of nodes
                    if (entry == entryGrid.Items[i])
                        bFound = true;
                    else
                        i++;
                }

                int iNode = 0;
                // Fills the target row and the rows below it, one dragged item per row. Column
                // items overwrite Column and ColumnType, and other items overwrite Expression and
                // ExpressionType and clear ConstExpression.
                for (; i < entryGrid.Items.Count && iNode < n; i++)
                {
                    entry = entryGrid.Items[i] as WhereClauseEntry;
                    if (entry != null)
                    {
                        if (DBSchema != null && sdo.ParentSchema is UITableSchema || 
                            DBSchema == null && sdo.ParentSchema is UIJSONSchema)
                        {
                            entry.Column = sdo.Entries[iNode].Name;
                            entry.ColumnType = sdo.Entries[iNode].Type;
                        }
                        else
                        {
                            entry.Expression = sdo.Entries[iNode].Name;
                            entry.ExpressionType = sdo.Entries[iNode].Type;
                            entry.ConstExpression = false;
                        }
                    }
                    iNode++;
                }

                // Any dragged entries left over once the last row is reached become new rows at
                // the end, up to the appliance limit. For example, 3 entries dropped on the last
                // row fill that row and append 2 more.
                for (; iNode < n; iNode++)
                {//not enough where clauses exist, so create the rest of these entries
                    // The cap is checked per added row, so items that fit are kept and only the
                    // rest are dropped, with one message.
                    if (entryGrid.Items.Count >= SystemLimits.Instance.MaxWhereAndOrderByClauses)
                    {
                        AppContainer.ShowMessageBox("Cannot add WHERE clause.\nOn this appliance the maximum number of WHERE clauses is " + SystemLimits.Instance.MaxWhereAndOrderByClauses.ToString(), "Error");
                        break;
                    }

                    if (DBSchema != null && sdo.ParentSchema is UITableSchema ||
                        DBSchema == null && sdo.ParentSchema is UIJSONSchema)
                    {
                        entry = new WhereClauseEntry("AND", sdo.Entries[iNode].Name, "=", "", "");
                        entry.ColumnType = sdo.Entries[iNode].Type;
                    }
                    else
                    {
                        entry = new WhereClauseEntry("AND", "", "=", sdo.Entries[iNode].Name, "");
                        entry.ExpressionType = sdo.Entries[iNode].Type;
                        entry.ConstExpression = false;
                    }

                    // The first row added to an empty grid gets FirstClause, which keeps row 0
                    // flagged.
                    if (entryGrid.Items.Count == 0)
                        entry.FirstClause = true;

                    entryGrid.Items.Add(entry);
                }
			}
			else if (res.VisualHit is ScrollViewer)
            {//below all clauses
                // OnAllowDrop already ensured these rows fit under the cap, so no limit check is
                // repeated here.
                foreach (SchemaEntry se in sdo.Entries)
                {
                    WhereClauseEntry entry;
                    if (DBSchema != null && sdo.ParentSchema is UITableSchema ||
                        DBSchema == null && sdo.ParentSchema is UIJSONSchema)
                    {
                        entry = new WhereClauseEntry("AND", se.Name, "=", "", "");
                        entry.ColumnType = se.Type;
                    }
                    else
                    {
                        entry = new WhereClauseEntry("AND", "", "=", se.Name, "");
                        entry.ExpressionType = se.Type;
                    }

                    if (entryGrid.Items.Count == 0)
                        entry.FirstClause = true;

                    entryGrid.Items.Add(entry);
                }
            }
        }

        /// <summary>
        /// With nothing selected a blank row is appended; with one row selected a blank row is
        /// inserted at its position. Each new row starts as AND with "=" and empty column and
        /// expression.
        /// </summary>
        private void OnInsertClause(object sender, RoutedEventArgs e)
        {
            if (entryGrid.Items.Count >= SystemLimits.Instance.MaxWhereAndOrderByClauses)
            {
                AppContainer.ShowMessageBox("Cannot add WHERE clause.\nOn this appliance the maximum number of WHERE clauses is " + SystemLimits.Instance.MaxWhereAndOrderByClauses.ToString(), "Error");
                return;
            }

            if (entryGrid.SelectedItems.Count > 1)
            {
                AppContainer.ShowMessageBox("Multiple WHERE clauses are selected.\nYou must select a single WHERE clause to insert after.", "Warning");
                return;
            }

            if (entryGrid.SelectedItems.Count == 0)
            {
                WhereClauseEntry entry = new WhereClauseEntry("AND", "", "=", "", "");
                if (entryGrid.Items.Count == 0)
                    entry.FirstClause = true;
                entryGrid.Items.Add(entry);
                return;
            }

            WhereClauseEntry entry2 = new WhereClauseEntry("AND", "", "=", "", "");
            // Inserting at index 0 makes the new row the first clause, so the flag is moved from
            // the old first row to it.
            if (entryGrid.SelectedIndex == 0)
            {
                WhereClauseEntry firstEntry = entryGrid.Items[0] as WhereClauseEntry;
                if (firstEntry != null)
                    firstEntry.FirstClause = false;

                entry2.FirstClause = true;
            }
            // Insert at the selected index puts the new row where the selected row was and moves
            // that row and all after it down by one.
            entryGrid.Items.Insert(entryGrid.SelectedIndex, entry2);
        }

		private void OnDeleteClause(object sender, RoutedEventArgs e)
		{
            if (entryGrid.SelectedItems.Count == 0)
            {
                AppContainer.ShowMessageBox("No WHERE clause is selected to delete.", "Warning");
                return;
            }

            DeleteSelectedClauses();
		}

        /// <summary>
        /// Asks for confirmation first; both the Delete key and the delete button come through
        /// here.
        /// </summary>
        private void DeleteSelectedClauses()
        {
            if (AppContainer.ShowMessageBox("Do you wish to delete the selected WHERE clauses?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                return;

            // Removing a row also drops it from SelectedItems, so the loop takes the last selected
            // item each time until none are left.
            while (entryGrid.SelectedItems.Count > 0)
                entryGrid.Items.Remove(entryGrid.SelectedItems[entryGrid.SelectedItems.Count - 1]);

            // Whatever row is now at index 0 gets the FirstClause flag, which covers deleting the
            // old first row.
            if (entryGrid.Items.Count > 0)
            {
                WhereClauseEntry firstEntry = entryGrid.Items[0] as WhereClauseEntry;
                if (firstEntry != null)
                    firstEntry.FirstClause = true;
            }
        }

        /// <summary>
        /// Requires exactly one selected row whose operator takes an expression, then opens a
        /// centered ValueEditBox seeded with the current expression.
        /// </summary>
        private void OnEnterConstant(object sender, RoutedEventArgs e)
        {
            if (entryGrid.SelectedItems.Count == 0)
            {
                AppContainer.ShowMessageBox("No WHERE clause is selected to edit.", "Warning");
                return;
            }

            if (entryGrid.SelectedItems.Count > 1)
            {
                AppContainer.ShowMessageBox("Multiple WHERE clauses are selected.\nYou must select a single WHERE clause to edit.", "Warning");
                return;
            }

            WhereClauseEntry entry = entryGrid.Items[entryGrid.SelectedIndex] as WhereClauseEntry;
            if (entry.Op == "IS NULL" || entry.Op == "IS NOT NULL")
            {
                AppContainer.ShowMessageBox("IS NULL and IS NOT NULL operators do not take an expression.", "Warning");
                return;
            }

            ValueEditBox box = new ValueEditBox(entry.Expression);
            // LIKE operators take string values only, and IN takes a list of values, so the popup
            // is switched to the matching input style.
            if (entry.Op.Contains("LIKE"))
                box.ForceString();
            else if (entry.Op == "IN")
                box.ValueList();

            box.ValueAccepted += getExpressionConstant;

            box.Placement = System.Windows.Controls.Primitives.PlacementMode.Center;
            box.PlacementTarget = m_host;
            box.VerticalOffset = 0;
            box.HorizontalOffset = 0;
            box.IsOpen = true;
        }

        /// <summary>
        /// Writes to the row selected when the value is accepted and marks it constant, so Validate
        /// skips its type check. The handler is unhooked so each popup updates a row once.
        /// </summary>
        private void getExpressionConstant(object sender, RoutedEventArgs e)
        {
            ValueEditBox box = sender as ValueEditBox;
            WhereClauseEntry entry = entryGrid.Items[entryGrid.SelectedIndex] as WhereClauseEntry;
            ValueEditEventArgs ev = e as ValueEditEventArgs;

            entry.Expression = ev.Data;
            entry.ConstExpression = true;
            box.ValueAccepted -= getExpressionConstant;
        }

        private void OnMoveUp(object sender, RoutedEventArgs e)
        {
            if (entryGrid.SelectedItems.Count == 0)
            {
                AppContainer.ShowMessageBox("No WHERE clause is selected to move.", "Warning");
                return;
            }

            if (entryGrid.SelectedItems.Count > 1)
            {
                AppContainer.ShowMessageBox("Multiple WHERE clauses are selected.\nYou must select a single WHERE clause to move.", "Warning");
                return;
            }

            if (entryGrid.Items.Count == 1)
            {
                AppContainer.ShowMessageBox("Only one WHERE clauses is defined.\nYou cannot move the WHERE clause.", "Warning");
                return;
            }

            MoveUp();
        }

        /// <summary>
        /// Row 0 cannot move up, so it beeps. Moving row 1 up swaps the FirstClause flags with row
        /// 0. For example, with 3 rows and row 1 selected, the row is removed, put back at index 0
        /// and selected there.
        /// </summary>
        void MoveUp()
        {
            if (entryGrid.SelectedIndex == 0)
            {
                SystemSounds.Beep.Play();
                return;
            }

            int i = entryGrid.SelectedIndex;
            WhereClauseEntry entry = entryGrid.Items[i] as WhereClauseEntry;
            if (entry != null)
            {
                if (i == 1)
                {
                    entry.FirstClause = true;
                    WhereClauseEntry entry0 = entryGrid.Items[0] as WhereClauseEntry;
                    if (entry0 != null)
                        entry0.FirstClause = false;
                }

                entryGrid.Items.RemoveAt(i);
                entryGrid.Items.Insert(i - 1, entry);
                entryGrid.SelectedIndex = i - 1;
                entryGrid.ScrollIntoView(entry);
            }
        }

        private void OnMoveDown(object sender, RoutedEventArgs e)
        {
            if (entryGrid.SelectedItems.Count <= 0)
            {
                AppContainer.ShowMessageBox("No WHERE clause is selected to move.", "Warning");
                return;
            }

            if (entryGrid.SelectedItems.Count > 1)
            {
                AppContainer.ShowMessageBox("Multiple WHERE clauses are selected.\nYou must select a single WHERE clause to move.", "Warning");
                return;
            }

            if (entryGrid.Items.Count == 1)
            {
                AppContainer.ShowMessageBox("Only one WHERE clauses is defined.\nYou cannot move the WHERE clause.", "Warning");
                return;
            }

            MoveDown();
        }

        /// <summary>
        /// The last row cannot move down, so it beeps. Moving row 0 down hands FirstClause to the
        /// old row 1.
        /// </summary>
        void MoveDown()
        {
            if (entryGrid.SelectedIndex >= entryGrid.Items.Count - 1)
            {
                SystemSounds.Beep.Play();
                return;
            }

            int i = entryGrid.SelectedIndex;
            WhereClauseEntry entry = entryGrid.Items[i] as WhereClauseEntry;
            if (entry != null && entryGrid.Items.Count > 1)
            {
                if (i == 0)
                {
                    entry.FirstClause = false;
                    WhereClauseEntry entry1 = entryGrid.Items[1] as WhereClauseEntry;
                    if (entry1 != null)
                        entry1.FirstClause = true;
                }

                // After RemoveAt the list is one shorter, so a row that should become last is
                // appended. For example, with 3 rows and row 1 selected, 2 rows remain and 1 >= 1,
                // so the row is added at index 2. Row 0 in the same list is inserted at index 1.
                entryGrid.Items.RemoveAt(i);
                if (i >= entryGrid.Items.Count - 1)
                    entryGrid.Items.Add(entry);
                else
                    entryGrid.Items.Insert(i + 1, entry);

                entryGrid.SelectedIndex = i + 1;
                entryGrid.ScrollIntoView(entry);
            }
        }

		/// <summary>
		/// Delete skips the empty-selection warning of the button, but DeleteSelectedClauses still
		/// asks for confirmation.
		/// </summary>
		private void entryGrid_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Delete)
			{
				DeleteSelectedClauses();
			}
		}

        private void OnOpenDBSchema(object sender, RoutedEventArgs e)
        {
            OpenDBSchema();
        }

        private void OnOpenExpressionSchema(object sender, RoutedEventArgs e)
        {
            OpenExprSchema();
        }

        /// <summary>
        /// Table mode opens the table within its database schema, joining the path with a
        /// backslash; JSON mode opens the stored schema as a generic schema.
        /// </summary>
        ViewPane OpenDBSchema()
        {
            if (DBSchema != null)
                return AppContainer.layout.OpenSchema(DBSchema.Path + "\\" + DBTable, SchemaType.Database, null);

            return AppContainer.layout.OpenSchema(uiSchema.Path, SchemaType.Generic, null);
        }

        /// <summary>
        /// The button is passed as the anchor for the automation schema that expression items are
        /// dragged from.
        /// </summary>
        void OpenExprSchema()
        {
            AppContainer.layout.OpenAutomationSchema(OpenExpressionSchemaButton);
        }

        void OpenSchemas()
        {
        }

        /// <summary>
        /// Shows the where-clause help page and then logs the access through the appliance's edit
        /// handler as a system log command.
        /// </summary>
        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            HelpInterface.Help.ShowContextHelp(AppContainer.configWindow, HelpInterface.ContextIDs.Where_Clause);

            string msg = "Help Page: Where Clause, accessed from Where Clause Pane";
            LogMessageEditCommand logEdit = new LogMessageEditCommand(AppContainer.Config.ConfigVersion, LogType.SYSTEM, msg);
            AppContainer.CurAppliance.EditHandler.ExecuteCommand(logEdit, null, Dispatcher, null);
        }

        /// <summary>
        /// When a null-test operator is picked, the combo box's cell is found among the row's
        /// cells, and the text in the next cell is cleared. Only the displayed expression text is
        /// blanked here.
        /// </summary>
        private void Condition_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox box = sender as ComboBox;

            if (e.AddedItems.Count == 0)
                return;

            ComboBoxItem item = e.AddedItems[0] as ComboBoxItem;
            if (String.Compare(item.Content.ToString(), "IS NULL") == 0 ||
                String.Compare(item.Content.ToString(), "IS NOT NULL") == 0)
            {
                DependencyObject parent = VisualTreeHelper.GetParent(box);
                parent = VisualTreeHelper.GetParent(parent);
                if (parent != null)
                {
                    for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
                    {
                        if (VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(parent, i), 0) == box)
                        {
                            TextBlock tb = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(parent, i+1), 0) as TextBlock;
                            if (tb != null)
                                tb.Text = "";

                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// SelectionChanged bubbles up from the operator combo boxes inside rows as well as from
        /// row selection, so both item kinds are handled. The constant button is disabled only when
        /// the newly selected row or operator is a null-test operator.
        /// </summary>
        private void entryGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            constantButton.IsEnabled = true;
            if(e.AddedItems.Count == 1)
            {
                WhereClauseEntry entry = e.AddedItems[0] as WhereClauseEntry;
                if(entry != null)
                {
                    if (entry.Op == "IS NULL" || entry.Op == "IS NOT NULL")
                        constantButton.IsEnabled = false;
                }
                else
                {
                    ComboBoxItem item = e.AddedItems[0] as ComboBoxItem;
                    if (item != null)
                    {
                        string opStr = item.Content as string;
                        if (opStr == "IS NULL" || opStr == "IS NOT NULL")
                            constantButton.IsEnabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Table mode keeps the operators from the markup. JSON mode replaces them with the six
        /// plain comparisons and then tries to reselect the previously chosen operator by its text.
        /// </summary>
        void OpComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            if (DBSchema != null)
                return;

            ComboBox opCombo = sender as ComboBox;
            if (opCombo == null)
                return;

            string srcText = "";
            ComboBoxItem srcItem = opCombo.SelectedValue as ComboBoxItem;
            if (srcItem != null)
                srcText = srcItem.Content.ToString();

            opCombo.Items.Clear();
            AddOp(opCombo, "=");
            AddOp(opCombo, "<");
            AddOp(opCombo, "<>");
            AddOp(opCombo, "<=");
            AddOp(opCombo, ">");
            AddOp(opCombo, ">=");
            
            foreach (ComboBoxItem cbi in opCombo.Items)
            {
                TextBlock tb = cbi.Content as TextBlock;
                if (tb != null && tb.Text == srcText)
                {
                    opCombo.SelectedValue = cbi;
                    return;
                }
            }
        }

        /// <summary>
        /// The operator text is wrapped in a TextBlock, which is why the reselect loop above
        /// compares against TextBlock.Text.
        /// </summary>
        void AddOp(ComboBox opControl, string strOp)
        {
            TextBlock text = new TextBlock();
            text.Text = strOp;
            ComboBoxItem comboItem = new ComboBoxItem();
            comboItem.Content = text;
            opControl.Items.Add(comboItem);

        }
    }
}
