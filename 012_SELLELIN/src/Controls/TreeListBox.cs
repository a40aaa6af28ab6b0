/*
 * Shows a hierarchical source as a flat ListBox. Each root of HierarchalItemsSource is wrapped in
 * a level-0 TreeListBoxInfo and placed in a composite observable collection, which becomes
 * ItemsSource, while a parallel list keeps the root positions. Changes to an observable source are
 * mirrored by inserting or removing a root together with its descendant rows; other kinds of
 * change rebuild everything. Containers are TreeListBoxItems, which are announced through
 * NewItemCreated and then prepared with their row info. Mouse selection uses the same private-list
 * scheme as SELLELINListView, and the Left and Right keys collapse, expand or move focus between
 * parent and child rows.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELLELIN.Tools;
using System;

namespace SELLELIN.Controls
{
	public class TreeListBox : ListBox
	{
		public TreeListBox()
		{
			// All four handlers use handledEventsToo, so they still run after items or the base
			// ListBox have handled the event.
			this.AddHandler(
					UIElement.MouseDownEvent,
					new MouseButtonEventHandler(TreeListBox_MouseDown), true);

			this.AddHandler(
					UIElement.MouseUpEvent,
					new MouseButtonEventHandler(TreeListBox_MouseUp), true);

			this.AddHandler(
					UIElement.MouseLeaveEvent,
					new MouseEventHandler(TreeListBox_MouseLeave), true);

			this.AddHandler(
					UIElement.KeyDownEvent,
					new KeyEventHandler(TreeListBox_KeyDown), true);
		}


		#region NewItemCreated Event e Handler

		/// <summary>
		/// Occurs whenever a new TreeListBoxItem is generated.
		/// </summary>
		public event EventHandler<TreeListBoxItemCreatedEventArgs> NewItemCreated;

		/// <summary>
		/// Raised while a container is prepared, before PrepareItem gives it its info.
		/// </summary>
		protected void OnNewItemCreated(TreeListBoxItemCreatedEventArgs e)
		{
			if (NewItemCreated != null) NewItemCreated(this, e);
		}

		#endregion NewItemCreated Event e Handler


		#region ChildItemSourcePath DependencyProperty

		public static readonly DependencyProperty ChildItemSourcePathProperty =
				DependencyProperty.Register(
						"ChildItemSourcePath", typeof(string),
						typeof(TreeListBox),
						new UIPropertyMetadata(null));

		public string ChildItemSourcePath
		{
			get { return (string)GetValue(ChildItemSourcePathProperty); }
			set { SetValue(ChildItemSourcePathProperty, value); }
		}

		#endregion ChildItemSourcePath DependencyProperty


		#region CompositeChildCollection Property

		/// <summary>
		/// Rows in display order: each root is followed by as many rows as its ChildrenCount. The
		/// index arithmetic in the change handler depends on this layout.
		/// </summary>
		private ObservableCollection<TreeListBoxInfo> compositeChildCollection = new ObservableCollection<TreeListBoxInfo>();

		internal ObservableCollection<TreeListBoxInfo> CompositeChildCollection
		{
			get { return this.compositeChildCollection; }
		}

		#endregion CompositeChildCollection Property


		#region HierarchalItemsSource DependencyProperty

		/// <summary>
		/// Setting this rebuilds the rows and moves the collection-changed subscription from the
		/// old value to the new one.
		/// </summary>
		public static readonly DependencyProperty HierarchalItemsSourceProperty =
				DependencyProperty.Register(
						"HierarchalItemsSource", typeof(IEnumerable),
						typeof(TreeListBox),
						new UIPropertyMetadata(null,
								delegate(DependencyObject sender, DependencyPropertyChangedEventArgs e)
								{
									((TreeListBox)sender).GenerateItemsSource(
											e.OldValue as IEnumerable,
											e.NewValue as IEnumerable);
								}));

		public IEnumerable HierarchalItemsSource
		{
			get { return (IEnumerable)GetValue(HierarchalItemsSourceProperty); }
			set { SetValue(HierarchalItemsSourceProperty, value); }
		}

		#endregion HierarchalItemsSource DependencyProperty


		#region ItemsSource Generators

		/// <summary>
		/// Rows are rebuilt first and the subscription is moved afterwards. A single handler
		/// instance is kept, so -= removes exactly the delegate that += added.
		/// </summary>
		private void GenerateItemsSource(IEnumerable oldValue, IEnumerable newValue)
		{
			// First validate and reset the ItemsSource
			this.ResetItemsSource(newValue);

			// Manage Notifications
			if (this.notificationEnableCollectionHandler == null)
			{
				this.notificationEnableCollectionHandler = new NotifyCollectionChangedEventHandler(
					NotificationEnableCollectionCollectionChanged);
			}

			// A source without change notifications is read once; later changes to it are not
			// reflected.
			INotifyCollectionChanged oldIncc = oldValue as INotifyCollectionChanged;
			if (oldIncc != null)
			{
				oldIncc.CollectionChanged -= this.notificationEnableCollectionHandler;
			}

			INotifyCollectionChanged newIncc = newValue as INotifyCollectionChanged;
			if (newIncc != null)
			{
				newIncc.CollectionChanged += this.notificationEnableCollectionHandler;
			}
		}

		/// <summary>
		/// A null source only clears ItemsSource and leaves both internal lists as they were. A
		/// non-null source rebuilds both lists with one level-0 row per root, dropping any
		/// descendant rows.
		/// </summary>
		private void ResetItemsSource(IEnumerable newValue)
		{
			if (newValue != null)
			{
				this.compositeChildCollection.Clear();

				if (this.rootNodesInfo == null)
				{ this.rootNodesInfo = new List<TreeListBoxInfo>(); }
				else
				{ this.rootNodesInfo.Clear(); }

				// NOTE: We should have a complete recursive search done in-order to ensure the
				//       heirarchal stucture here is intact. However, we are assuming here that
				//       the provided source is auto-generated with the correct hierarchy.
				foreach (object rootItem in newValue)
				{
					TreeListBoxInfo info = new TreeListBoxInfo(0, rootItem);
					this.compositeChildCollection.Add(info);
					this.rootNodesInfo.Add(info);
				}

				// The same collection instance is reused on every rebuild; its Clear and Add calls
				// notify the view directly.
				this.ItemsSource = this.compositeChildCollection;
			}
			else
			{
				this.ItemsSource = null;
			}
		}

		private void NotificationEnableCollectionCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					if (e.NewItems != null)
					{
						// Consecutive new items go to consecutive root positions. The composite
						// index is the sum of ChildrenCount + 1 over the roots before the new one:
						// inserting at root 2 after roots with 3 and 0 descendants gives
						// (3+1)+(0+1) = 5. The root index is clamped to the root count, so a start
						// past the end appends.
						int indexOffset = 0;
						foreach (object item in e.NewItems)
						{
							// Get compisite collection index
							int rootIndex = Math.Min(e.NewStartingIndex + indexOffset, this.rootNodesInfo.Count);
							int compositeInsertIndex = 0;
							for (int count = rootIndex - 1; 0 <= count; --count)
							{
								compositeInsertIndex += this.rootNodesInfo[count].ChildrenCount + 1;
							}

							// Create TreeListBoxInfo
							TreeListBoxInfo info = new TreeListBoxInfo(0, item);

							// Insert at correct index
							this.rootNodesInfo.Insert(Math.Min(e.NewStartingIndex + indexOffset, this.rootNodesInfo.Count), info);
							this.compositeChildCollection.Insert(compositeInsertIndex, info);

							indexOffset++;
						}
					}
					break;

				case NotifyCollectionChangedAction.Remove:
					// The removed root is looked up by reference in the composite list; if it is
					// found before its own root index or past the end, the root index is used
					// instead.
					if (this.compositeChildCollection.Count > e.OldStartingIndex)
					{
						TreeListBoxInfo itemsToRemoveInfo = this.rootNodesInfo[e.OldStartingIndex];
						int compositeRemoveIndex = this.compositeChildCollection.IndexOf(itemsToRemoveInfo);
						if (compositeRemoveIndex < e.OldStartingIndex || compositeRemoveIndex > compositeChildCollection.Count)
							compositeRemoveIndex = e.OldStartingIndex;

						// Remove the relevant children (from the Composite Root Node)
						for (int count = 0; count < itemsToRemoveInfo.ChildrenCount; ++count)
						{
							// Removing at one index ChildrenCount + 1 times in total takes out the
							// root row and the descendant rows after it as one block: a root with
							// 2 descendants at composite index 4 loses rows 4, 5 and 6.
							this.compositeChildCollection.RemoveAt(compositeRemoveIndex);
						}

						// Remove the relevant items (from the Composite Root Node and from the Root Nodes collection)
						this.compositeChildCollection.RemoveAt(compositeRemoveIndex);
						this.rootNodesInfo.RemoveAt(e.OldStartingIndex);
					}
					break;

				case NotifyCollectionChangedAction.Replace:
				case NotifyCollectionChangedAction.Move:
				// These changes rebuild the rows from the sender, so afterwards only root rows
				// remain.
				case NotifyCollectionChangedAction.Reset:
					// Just reset the whole thing
					this.ResetItemsSource(sender as IEnumerable);
					break;
			}
		}

		private void UpdateSelectItems()
		{
			this.SelectedItems.Clear();
			foreach (var item in this.selectedItems)
			{
				this.SelectedItems.Add(item);
			}
		}

		/// <summary>
		/// Same multi-select rules as SELLELINListView; a press on the expander returns early so
		/// the toggle keeps working.
		/// </summary>
		protected void TreeListBox_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// A press that hits neither an expander nor a row changes nothing and is not marked
			// handled.
			if (this.SelectionMode == System.Windows.Controls.SelectionMode.Extended)
			{
				VisualUtility visualUtility = new VisualUtility();
				var clickedItem = visualUtility.SearchForAllowedType(e.OriginalSource as DependencyObject, new System.Type[] { typeof(TreeExpander), typeof(TreeListViewItem) });
				if (clickedItem is TreeExpander)
					return;

				if (clickedItem is TreeListViewItem)
				{
					this.active = clickedItem as TreeListViewItem;
					var shiftDown = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
					var ctrlDown = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;

					if ((this.anchor != null) && shiftDown)
					{
						if (!ctrlDown)
							this.selectedItems.Clear();

						// The range runs from anchor row to clicked row in composite order, so it
						// includes any descendant rows shown between them: anchor at row 1 and a
						// click at row 4 adds rows 1 through 4.
						var anchorIndex = this.ItemContainerGenerator.IndexFromContainer(this.anchor);
						var activeIndex = this.ItemContainerGenerator.IndexFromContainer(this.active);

						var end = Math.Max(anchorIndex, activeIndex);
						var start = Math.Min(anchorIndex, activeIndex);
						for (var index = start; index <= end; index++)
						{
							if (index >= 0 && index < this.Items.Count)
								this.selectedItems.Add(Items[index]);
						}
						this.active = null;
					}
					else
					{
						this.anchor = this.active;
						// As in the list view, a press on an already selected row leaves active
						// set, and the release then decides the outcome.
						if (!this.selectedItems.Contains(this.active.DataContext))
						{
							if (!ctrlDown)
								this.selectedItems.Clear();

							this.selectedItems.Add(this.active.DataContext);
							this.active = null;
						}
					}

					this.UpdateSelectItems();
					e.Handled = true;
				}
			}
		}

		protected void TreeListBox_MouseLeave(object sender, MouseEventArgs e)
		{
			this.active = null;
		}

		protected void TreeListBox_MouseUp(object sender, MouseButtonEventArgs e)
		{
			if ((this.SelectionMode == System.Windows.Controls.SelectionMode.Extended) && (this.active != null))
			{
				VisualUtility visualUtility = new VisualUtility();
				var clickedItem = visualUtility.SearchForAllowedType(e.OriginalSource as DependencyObject, new System.Type[] { typeof(TreeExpander), typeof(TreeListViewItem) });
				// Only a release over the pressed row counts, and right-button releases never
				// change the selection.
				if ((clickedItem == this.active) && (e.ChangedButton != MouseButton.Right))
				{
					var ctrlDown = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;

					if (this.selectedItems.Contains(this.active.DataContext))
					{
						if (ctrlDown)
							this.selectedItems.Remove(this.active.DataContext);
						else
						{
							this.selectedItems.Clear();
							this.selectedItems.Add(this.active.DataContext);
						}
						this.UpdateSelectItems();
					}

					e.Handled = true;
				}

				this.active = null;
			}
		}

		protected void TreeListBox_KeyDown(object sender, KeyEventArgs e)
		{
			// Keys other than Left and Right only copy the base keyboard selection into the
			// private list. Left and Right are handled here, and only when a row to act on is
			// found.
			if ((e.Key != Key.Left) && (e.Key != Key.Right))
			{
				this.selectedItems.Clear();
				IEnumerableUtility.ForEach(this.SelectedItems, (item) =>
				{
					this.selectedItems.Add(item);
				});
			}
			else
			{
				// When nothing is selected, Left and Right are left to the base ListBox.
				if (this.SelectedItems.Count > 0)
				{
					TreeListBoxInfo info = null;
					TreeListBoxItem focusingItem = null;

					// Get focus item
					if (Keyboard.FocusedElement is TreeListBoxItem)
					{
						focusingItem = Keyboard.FocusedElement as TreeListBoxItem;
						info = this.ItemContainerGenerator.ItemFromContainer(focusingItem) as TreeListBoxInfo;
					}

					// If no element holds focus, use a selected item with a focused element
					if ((info == null) || (focusingItem == null))
					{
						// Falls back to the selected rows and stops at one whose container has
						// focus. If none has focus, the last selected row is used, and nothing
						// happens if its container has not been generated.
						foreach (object o in this.SelectedItems)
						{
							info = (TreeListBoxInfo)o;
							focusingItem = this.ItemContainerGenerator.ContainerFromItem(info) as TreeListBoxItem;
							if ((focusingItem != null) && focusingItem.IsFocused)
							{
								break;
							}
						}
					}
					if (focusingItem == null)
						return;

					// React behaviour (if useful) on key press
					if (e.Key == Key.Left)
					{
						// Collapse item
						if (info.IsExpanded)
						{
							focusingItem.IsExpanded = false;
						}
						// Focus parent item
						else
						{
							// In case of root items: noting to do, otherwise search for parent
							if (info.Level > 0)
							{
								// Walks up from the row above until it meets a smaller level,
								// which is the nearest parent. From a level-2 row at index 7, with
								// rows 6 and 5 at levels 2 and 1, it stops at 5. Level-0 rows
								// never get here, so a parent always lies above.
								int parentLevel = info.Level;
								int i = this.ItemContainerGenerator.IndexFromContainer(focusingItem) - 1;
								while (compositeChildCollection[i].Level >= parentLevel)
									--i;
								focusingItem = this.ItemContainerGenerator.ContainerFromIndex(i) as TreeListBoxItem;
								// If the parent has no container because it is scrolled out, the
								// parent is scrolled into view and the list re-measured so the
								// generator creates one; if there is still none, the key is
								// ignored.
								if (focusingItem == null)
								{
									ScrollIntoView(compositeChildCollection[i]);
									MeasureCore(new Size(this.ActualWidth, this.ActualHeight));
									focusingItem = this.ItemContainerGenerator.ContainerFromIndex(i) as TreeListBoxItem;
									if (focusingItem == null)
										return;
								}
								focusingItem.Focus();
							}
						}
					}
					else if (e.Key == Key.Right)
					{
						// Expand item
						if (!focusingItem.HideExpander)
						{
							if (!info.IsExpanded)
							{
								focusingItem.IsExpanded = true;
							}
							// Focus first child
							else
							{
								// In case of already leaf item: nothing to do
								if (info.ChildrenCount > 0)
								{
									// The first child is the next row in the composite list; if
									// its container is not generated, the key is ignored without
									// touching the selection.
									focusingItem = this.ItemContainerGenerator.ContainerFromIndex(
										this.ItemContainerGenerator.IndexFromContainer(focusingItem) + 1) as TreeListBoxItem;
									if (focusingItem != null)
										focusingItem.Focus();
									else
										return;
								}
							}
						}
					}

					// With Ctrl alone or Shift alone the row the key ended on is added to the
					// selection; with no modifier, or with both, it replaces the selection.
					if ((Keyboard.Modifiers != ModifierKeys.Control) && (Keyboard.Modifiers != ModifierKeys.Shift))
					{
						this.selectedItems.Clear();
					}
					this.selectedItems.Add(focusingItem.DataContext);
					this.UpdateSelectItems();
					e.Handled = true;
					return;
				}
			}
		}

		#endregion ItemsSource Generators


		#region Override Methods

		protected override bool IsItemItsOwnContainerOverride(object item)
		{
			// Every source item gets a wrapping container; a TreeListBoxItem placed directly in
			// the source throws instead.
			if (item is TreeListBoxItem)
				throw new NotSupportedException("The current implementation does not support generation of it's own kind");

			// Single level should be the default and then the user should
			//   override on a case by case to support heirarchies.
			return false;
		}

		protected override DependencyObject GetContainerForItemOverride()
		{
			// Get new container and set the parent TreeListBox
			return new TreeListBoxItem(this);
		}

		protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
		{
			// Ensure usage
			TreeListBoxItem itm = element as TreeListBoxItem;
			// The item arriving here is always a composite row, since ItemsSource is the composite
			// collection.
			TreeListBoxInfo inf = item as TreeListBoxInfo;

			// Call events set preparing properties
			OnNewItemCreated(new TreeListBoxItemCreatedEventArgs(itm, inf));
			itm.PrepareItem(inf);

			// Prepare for overridden ItemsControl
			base.PrepareContainerForItemOverride(element, inf.DataItem);
		}

		protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
		{
			base.OnItemsSourceChanged(oldValue, newValue);
		}

		#endregion Override Methods


		/// <summary>
		/// Calls are compiled only where the calling code defines UNIT_TESTS. It rebuilds the rows
		/// as if the source had changed from null.
		/// </summary>
		[Conditional("UNIT_TESTS")]
		public void ExposedGenerateItemsSource(IEnumerable newValue)
		{
			GenerateItemsSource(null, newValue);
		}

		#region Private Members

		/// <summary>
		/// Root rows in source order, parallel to the roots inside the composite list; created by
		/// the first rebuild with a non-null source.
		/// </summary>
		private List<TreeListBoxInfo> rootNodesInfo;
		private NotifyCollectionChangedEventHandler notificationEnableCollectionHandler;

		#endregion Private Members


		/// <summary>
		/// Mouse selection state, used the same way as in SELLELINListView.
		/// </summary>
		private List<object> selectedItems = new List<object>();
		private TreeListViewItem anchor;
		private TreeListViewItem active;
	};
}
