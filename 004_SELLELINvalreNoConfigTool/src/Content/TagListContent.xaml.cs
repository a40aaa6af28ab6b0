/*
 * Shows one device's tag list as a hierarchical grid, lets the user filter it by tag name and by
 * base type, and offers context-menu actions: drag tags out, set them writable or read-only,
 * generate XSD or JSON schemas, and add, edit or delete tags. InitializeContent looks up the
 * device's tag-list schema in the configuration and binds its FilteredChildren to the grid. The
 * filter handlers keep m_filters, the stored filter texts, the two filter panels and
 * m_invisibleItems in step, then re-run the source's Filter. Writable changes, tag edits and
 * deletions run asynchronously: the busy overlay is shown, the request is sent with a Dispatcher,
 * and a callback hides the overlay and then continues or reports failure. Export and Import carry
 * the device path, the scroll offsets and the filter state through an XML element.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Schema;
using SELLELIN.Controls;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.Tools;
using static SELLELIN.Tools.DragDropUtility;
using SELLELIN.valreNo.ConfigTool.Layout;
using SELLELIN.valreNo.ConfigTool.Popups;
using SELLELIN.valreNo.InterfaceControls;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.EditModel.Security;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.EditModel.Visitors;
using static SELLELIN.valreNo.EditModel.Config;
using SELLELIN.valreNo.EditModel.EvriRoUtils;

namespace SELLELIN.valreNo.ConfigTool.Content
{
	/// <summary>
	/// Interaction logic for TagListContent.xaml
	/// </summary>
    public partial class TagListContent : ConfigToolContent, IKeyContent
	{
        /// <summary>
        /// Device path given to InitializeContent. It is also the single key returned by
        /// GetKeyContent and the Device attribute written by Export.
        /// </summary>
        private string m_device = null;
        public string DeviceName
        {
            get
            {
                return m_device;
            }
        }

        /// <summary>
        /// Device instance resolved from m_device. It is null when the resolved path is not a
        /// DevInst, so the handlers test it before reading CanEditTags, CanEnumTags or CanEditUDTs.
        /// </summary>
        private DevInst m_dev = null;
        /// <summary>
        /// Name-filter delegate wrapping FilterByName. Its presence in m_filters is what marks the
        /// name filter as applied, as opposed to merely visible.
        /// </summary>
        private SELLELIN.valreNo.EditModel.UISchemas.FilterTest m_nameFilter;
        /// <summary>
        /// Number of filter panels (name and type) that are currently collapsed, starting with both
        /// hidden. Showing a panel decrements it and closing one increments it. At zero the
        /// add-filter button is collapsed because there is nothing left to add.
        /// </summary>
        private int m_invisibleItems = 2;
        /// <summary>
        /// Filter delegates currently applied to the tag source. The apply handlers check Contains
        /// before adding, and the close handlers remove their own delegate before re-filtering with
        /// whatever remains.
        /// </summary>
        private List<SELLELIN.valreNo.EditModel.UISchemas.FilterTest> m_filters = new List<SELLELIN.valreNo.EditModel.UISchemas.FilterTest>();
        /// <summary>
        /// Trimmed text of the applied name filter. It is null while the name filter is not
        /// applied, and Export writes it only when m_nameFilter is in m_filters.
        /// </summary>
        private string m_nameFilterText = null;
        /// <summary>
        /// Matcher built from m_nameFilterText and used by FilterByName. It is replaced on each
        /// apply and set to null when the name filter is closed.
        /// </summary>
        private Filter m_filter = null;
        private SELLELIN.valreNo.EditModel.UISchemas.FilterTest m_typeFilter;
        /// <summary>
        /// Text of the applied type filter. FilterByType compares it case-insensitively with the
        /// tag's base-type enum name.
        /// </summary>
        private string m_typeFilterText = null;
        /// <summary>
        /// Tag-list schema for the device, taken from Config.TagLists. It stays null if the device
        /// has no entry there.
        /// </summary>
        private UIDevSchema m_tagSource = null;
        /// <summary>
        /// Tag whose value is being entered through the ValueEditBox opened by SetValue. parseValue
        /// writes the parsed value back to it.
        /// </summary>
        private UITagSchema currentTag;
        /// <summary>
        /// Tags sent in the most recent writable/read-only request. WriteableComplete resets it to
        /// null.
        /// </summary>
        private List<SELLELIN.valreNo.EditModel.UISchemas.UITagSchema> tagEntryList = new List<SELLELIN.valreNo.EditModel.UISchemas.UITagSchema>();
        /// <summary>
        /// Lock list sent with the most recent edit request. DoTagEditImpl hands its first lock to
        /// the edit content so the edit happens under that lock.
        /// </summary>
        private List<SELLELIN.valreNo.EditModel.EditCommands.Lock> Locks = null;
        /// <summary>
        /// Pane hosting this content. It is used as the modal parent and as the placement reference
        /// for the New/Edit Tag panes, and its position sizes the needs-edit pane.
        /// </summary>
        private ViewPane m_host;
        /// <summary>
        /// Records whether the last CallSetWriteable asked for writable (true) or read-only
        /// (false), so WriteableComplete can word its failure message.
        /// </summary>
        private bool writeableValue;

        public TagListContent() : base()
        {
            // Content is available in both offline and online projects.
            DisplayScope = ProjectType.BF_OFFLINE | ProjectType.BF_ONLINE;
            InitializeComponent();

			// Pointing the menu items' CommandTarget at tagContent makes command routing start
			// from that element rather than from the menu.
			newTagItem.CommandTarget = this.tagContent;
			editTagItem.CommandTarget = this.tagContent;
			delTagItem.CommandTarget = this.tagContent;

			// Both filter delegates are created once, so later Contains/Remove calls on m_filters
			// match the same delegates that were added.
			m_nameFilter = new SELLELIN.valreNo.EditModel.UISchemas.FilterTest(this.FilterByName);
			m_typeFilter = new SELLELIN.valreNo.EditModel.UISchemas.FilterTest(this.FilterByType);
		}

		private void UserControl_Loaded( object sender, RoutedEventArgs e )
		{
			// One EDIT_DEVTREE permission check enables or disables every editing menu item in one
			// pass when the control loads.
			bool editable = AppContainer.CheckPermission( Permission.EDIT_DEVTREE );

			refreshTagListItem.IsEnabled = editable;
			newTagItem.IsEnabled = editable;
			editTagItem.IsEnabled = editable;
			delTagItem.IsEnabled = editable;
			writableItem.IsEnabled = editable;
			readonlyItem.IsEnabled = editable;

			// Registers the grid as a drag source with CreateDragData as the data builder.
			// UserControl_Unloaded removes the registration again.
			AppContainer.dragDropManager.SubscribeDrag( tagGrid, CreateDragData );
			tagGrid.Focus();
		}
		
		private void UserControl_Unloaded( object sender, RoutedEventArgs e )
		{
			// Pairs with the subscription in UserControl_Loaded, so an unloaded grid no longer
			// starts drags.
			AppContainer.dragDropManager.UnsubscribeDrag( tagGrid );
		}

		/// <summary>
		/// Decides whether a drag can start and builds its payload. The hit element must lie inside
		/// a TreeListViewItem; then every selected UITagSchema with non-null Data is cloned into a
		/// SchemaDragObj offered as a Copy. It returns false with no data when the hit is outside a
		/// row or no selected tag has Data.
		/// </summary>
		private bool CreateDragData( DragArgs args, out DataObject data, out DragDropEffects effects )
		{
			Point mouse = args.GetMousePosition( (IInputElement)args.SubscribedElement );

			DependencyObject item = args.HitItem;
			// Walks up the visual tree from the hit element. Reaching the TreeListView itself, a
			// TreeExpander or the tree root before any row means the press was on empty space or
			// an expander, so no drag starts.
			while ( !(item is TreeListViewItem) )
			{
				if ( item is TreeListView || item is TreeExpander || item == null )
				{
					data = null;
					effects = DragDropEffects.None;
					return false;
				}
				item = VisualTreeHelper.GetParent( item );
			}

			// The payload comes from the whole current selection, not only from the row under the
			// pointer.
			System.Collections.IList tags = tagGrid.SelectedItems;
			if ( tags != null && tags.Count > 0 )
			{
				List<SELLELIN.valreNo.EditModel.SchemaEntry> schemaList = new List<SELLELIN.valreNo.EditModel.SchemaEntry>();
				foreach ( object obj in tags )
				{
					TreeListBoxInfo info = obj as TreeListBoxInfo;
					if ( info != null )
					{
						if ( info.DataItem is SELLELIN.valreNo.EditModel.UISchemas.UITagSchema )
						{
							SELLELIN.valreNo.EditModel.UISchemas.UITagSchema tagInfo = info.DataItem as SELLELIN.valreNo.EditModel.UISchemas.UITagSchema;
							if ( tagInfo != null )
							{
								if ( tagInfo.Data != null )
								{
									// Each entry is cloned, so the drop side receives its own
									// entries rather than the ones shown in this list.
									schemaList.Add( tagInfo.Data.Clone() as SELLELIN.valreNo.EditModel.SchemaEntry );
								}
							}
						}
					}
				}
				if ( schemaList.Count > 0 )
				{
					SchemaDragObj dragObj = new SchemaDragObj();
					// The drop side gets the configuration's AutomationSchema as the parent of the
					// dragged entries.
					dragObj.ParentSchema = AppContainer.Config.AutomationSchema;
					dragObj.Entries = schemaList.ToArray();
					data = new DataObject( typeof( SchemaDragObj ), dragObj );
					effects = DragDropEffects.Copy;
					return true;
				}
			}
			data = null;
			effects = DragDropEffects.None;
			return false;
		}

        /// <summary>
        /// Binds this content to a device. It stores the path, resolves the DevInst and, if
        /// Config.TagLists has an entry for the path, refreshes the writable flags and binds the
        /// grid. Any filters already in m_filters are re-applied to the new source. If the path has
        /// no tag list, m_tagSource and the grid binding are left unchanged.
        /// </summary>
        public void InitializeContent(string device)
        {
            m_device = device;
            m_dev = AppContainer.Config.ResolvePath( device ) as DevInst;

            if (AppContainer.Config.TagLists.Contains(device))
            {
                m_tagSource = AppContainer.Config.TagLists[device];
                // The grid is detached first; ExpandToMatches or the else branch then rebinds it
                // to FilteredChildren.
                ClearCollection();

                // Writable flags are updated before the filtered children are handed to the grid.
                m_tagSource.UpdateWritable();  
                if (m_filters.Any())
                {
                    m_tagSource.Filter(m_filters.ToArray());
                    this.ExpandToMatches();
                }
                else
                {
                    tagGrid.HierarchalItemsSource = m_tagSource.FilteredChildren;
                }
            }
        }

        public void ClearSchema()
        {
            tagGrid.HierarchalItemsSource = null;
        }

		/// <summary>
		/// Asks each top-level UITagSchema child of the tag source to realize its whole subtree.
		/// Children of any other schema type are skipped.
		/// </summary>
		public void RealizeAllChildren()
		{
			foreach ( UISchema childSchema in m_tagSource.Children )
			{
				UITagSchema tagChild = childSchema as UITagSchema;
				if ( tagChild != null )
				{
					tagChild.RealizeAllChildren();
				}
			}
		}
		/// <summary>
		/// Base-type names offered for the type filter: every BaseType enum name except the six
		/// removed below. A new list is built on each read and returned as a read-only wrapper.
		/// </summary>
		public IEnumerable<string> DataTypes
        {
            get
            {
                List<string> dataTypeStrings = new List<string>(Enum.GetNames(typeof(SELLELIN.valreNo.EditModel.Config.BaseType)));
                dataTypeStrings.Remove("INCOMPATIBLE_TYPE");
                dataTypeStrings.Remove("XML");
                dataTypeStrings.Remove("XMLFRAGMENT");
                dataTypeStrings.Remove("BLOB");
                dataTypeStrings.Remove("DECIMAL");
                dataTypeStrings.Remove("ANY_NUM");
                return dataTypeStrings.AsReadOnly();
            }
        }

        /// <summary>
        /// Set by whoever places this content in a pane. DoNewTag, DoTagEditImpl, EditUDTs_Click
        /// and the in-use path of DoDelTag read it.
        /// </summary>
        public ViewPane Host
        {
            get
            {
                return m_host;
            }
            set
            {
                m_host = value;
            }
        }

        /// <summary>
        /// Key identifying this content instance: a one-element array holding the device path, the
        /// same shape CreateKeyContent builds.
        /// </summary>
        public string[] GetKeyContent()
        {
            return new string[1] { m_device };
        }

        /// <summary>
        /// Builds the same one-element key as GetKeyContent from a device path, without needing an
        /// instance.
        /// </summary>
        public static string[] CreateKeyContent( string device )
        {
            return new string[1] { device };
        }

        /// <summary>
        /// Writes the device path, the grid's scroll offsets and the filter state. Offsets are
        /// written with ToString and read back in Import with double.Parse, both using the current
        /// culture.
        /// </summary>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement contentElem = doc.CreateElement("TagListContent");
            contentElem.SetAttribute("Device", m_device);
            ScrollViewer sv = tagGrid.FindVisualChild<ScrollViewer>();
            contentElem.SetAttribute("XScrollPos", sv.HorizontalOffset.ToString());
            contentElem.SetAttribute("YScrollPos", sv.VerticalOffset.ToString());
            // A visible panel gets its element even when no filter is applied, so Import can
            // restore an open but empty panel. The Filter attribute appears only when the filter
            // is active.
            if (nameFilter.Visibility == Visibility.Visible)
            {
                XmlElement nameElem = doc.CreateElement("NameFilter");
                if (m_filters.Contains(m_nameFilter))
                {
                    nameElem.SetAttribute("Filter", m_nameFilterText);
                }
                contentElem.AppendChild(nameElem);
            }
            if (typeFilter.Visibility == Visibility.Visible)
            {
                XmlElement typeElem = doc.CreateElement("TypeFilter");
                if (m_filters.Contains(m_typeFilter))
                {
                    typeElem.SetAttribute("Filter", m_typeFilterText);
                }
                contentElem.AppendChild(typeElem);
            }
            return contentElem;
        }

        /// <summary>
        /// Restores state written by Export. InitializeContent runs first so that m_tagSource
        /// exists before any filter is applied. Each filter element present shows its panel and
        /// decrements m_invisibleItems, and its Filter attribute, if any, applies the filter. For
        /// example, with both elements present the count goes from 2 to 0 and the add button
        /// collapses. Any exception is rethrown as an XmlException that carries the original as its
        /// inner exception.
        /// </summary>
        public void Import(XmlElement elem)
        {
            try
            {
                InitializeContent(elem.GetAttribute("Device"));

                XmlElement nameFilterElem = elem.SelectSingleNode("NameFilter") as XmlElement;
                if (nameFilterElem != null)
                {
                    nameFilter.Visibility = Visibility.Visible;
                    m_invisibleItems--;
                    if (nameFilterElem.HasAttribute("Filter"))
                    {
                        // Applies the name filter as applyNameFilter_Click does, but uses the
                        // stored text as is, without trimming.
                        ClearCollection();
                        m_filters.Add(m_nameFilter);
                        m_nameFilterText = nameFilterElem.GetAttribute("Filter");
                        nameFilterText.Text = m_nameFilterText;
                        m_filter = new Filter(m_nameFilterText);
                        m_tagSource.Filter(m_filters.ToArray());
                        this.ExpandToMatches();
                    }
                }
                else
                {
                    nameFilter.Visibility = Visibility.Collapsed;
                }

                XmlElement typeFilterElem = elem.SelectSingleNode("TypeFilter") as XmlElement;
                if (typeFilterElem != null)
                {
                    typeFilter.Visibility = Visibility.Visible;
                    m_invisibleItems--;
                    if (typeFilterElem.HasAttribute("Filter"))
                    {
                        this.ClearCollection();
                        m_filters.Add(m_typeFilter);
                        m_typeFilterText = typeFilterElem.GetAttribute("Filter");
                        typeFilterText.Text = m_typeFilterText;
                        // When both elements carry filters, this second pass filters with both
                        // delegates in m_filters.
                        m_tagSource.Filter(m_filters.ToArray());
                        this.ExpandToMatches();
                    }
                }
                else
                {
                    typeFilter.Visibility = Visibility.Collapsed;
                }

                if ( m_invisibleItems <= 0 )
				{
					addFilter.Visibility = Visibility.Collapsed;
				}

                // Applying the template makes the grid's ScrollViewer part of the visual tree so
                // FindVisualChild can find it before the control has been rendered.
                tagGrid.ApplyTemplate();

                ScrollViewer sv = tagGrid.FindVisualChild<ScrollViewer>();
                if (elem.HasAttribute("XScrollPos"))
                {
                    // Offsets are parsed with the current culture, matching how Export wrote them.
                    sv.ScrollToHorizontalOffset(double.Parse(elem.GetAttribute("XScrollPos")));
                }
                if (elem.HasAttribute("YScrollPos"))
                {
                    sv.ScrollToVerticalOffset(double.Parse(elem.GetAttribute("YScrollPos")));
                }
            }
            catch (Exception e)
            {
                throw new XmlException("Unexpected XML format at TagListContent.Import(XmlElement)", e);
            }
        }

        private void CloseNameFilter_Click(object sender, RoutedEventArgs e)
        {
            CloseNameFilter();
        }

        /// <summary>
        /// If the name filter is applied, it is removed and the source is re-filtered with the
        /// remaining filters, or cleared when none remain; the grid is then rebound. Separately, a
        /// visible panel is collapsed and the add button shown again. A panel that was visible but
        /// never applied therefore only gets hidden.
        /// </summary>
        private void CloseNameFilter()
        {
            if (m_filters.Contains(m_nameFilter))
            {
                // The grid is detached while the source is re-filtered and rebound to
                // FilteredChildren afterwards.
                tagGrid.HierarchalItemsSource = null;
                m_filter = null;
                m_nameFilterText = null;
                m_filters.Remove(m_nameFilter);
                if (m_filters.Count > 0)
                {
                    m_tagSource.Filter(m_filters.ToArray());
                }
                else
                {
                    m_tagSource.ClearFilter();
                }
                tagGrid.HierarchalItemsSource = m_tagSource.FilteredChildren;
            }
            if (nameFilter.Visibility == Visibility.Visible)
            {
                nameFilter.Visibility = Visibility.Collapsed;
                addFilter.Visibility = Visibility.Visible;
                m_invisibleItems++;
            }
        }

        private void CloseTypeFilter_Click(object sender, RoutedEventArgs e)
        {
            CloseTypeFilter();
        }

        /// <summary>
        /// Same steps as CloseNameFilter for the type filter. The type filter has no Filter object,
        /// so only its text is cleared.
        /// </summary>
        private void CloseTypeFilter()
        {
            if (m_filters.Contains(m_typeFilter))
            {
                tagGrid.HierarchalItemsSource = null;
                m_typeFilterText = null;
                m_filters.Remove(m_typeFilter);
                if (m_filters.Count > 0)
                {
                    m_tagSource.Filter(m_filters.ToArray());
                }
                else
                {
                    m_tagSource.ClearFilter();
                }
                tagGrid.HierarchalItemsSource = m_tagSource.FilteredChildren;
            }
            if (typeFilter.Visibility == Visibility.Visible)
            {
                typeFilter.Visibility = Visibility.Collapsed;
                addFilter.Visibility = Visibility.Visible;
                m_invisibleItems++;
            }
        }

        /// <summary>
        /// Only shows the panel; no filtering happens until applyNameFilter_Click. With both panels
        /// hidden (count 2), adding the name filter leaves 1 and keeps the add button; adding the
        /// type filter next reaches 0 and hides it.
        /// </summary>
        private void AddNameFilter_Click(object sender, RoutedEventArgs e)
        {
            nameFilter.Visibility = Visibility.Visible;
            m_invisibleItems--;
            if (m_invisibleItems <= 0)
            {
                addFilter.Visibility = Visibility.Collapsed;
            }
        }

        private void AddTypeFilter_Click(object sender, RoutedEventArgs e)
        {
            typeFilter.Visibility = Visibility.Visible;
            m_invisibleItems--;
            if (m_invisibleItems <= 0)
            {
                addFilter.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Builds a fresh popup menu below the add button on each click. It lists only the filter
        /// panels that are currently collapsed.
        /// </summary>
        private void addFilter_Click(object sender, RoutedEventArgs e)
        {
            ContextMenu filterMenu = new System.Windows.Controls.ContextMenu();
            filterMenu.PlacementTarget = addFilter;
            filterMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            if (nameFilter.Visibility == Visibility.Collapsed)
            {
                MenuItem nameFilterMenuItem = new MenuItem();
                nameFilterMenuItem.Header = "Add Name Filter";
                nameFilterMenuItem.Click += new RoutedEventHandler(AddNameFilter_Click);
                filterMenu.Items.Add(nameFilterMenuItem);
            }
            if (typeFilter.Visibility == Visibility.Collapsed)
            {
                MenuItem typeFilterMenuItem = new MenuItem();
                typeFilterMenuItem.Header = "Add Type Filter";
                typeFilterMenuItem.Click += new RoutedEventHandler(AddTypeFilter_Click);
                filterMenu.Items.Add(typeFilterMenuItem);
            }
            filterMenu.IsOpen = true;
        }

        /// <summary>
        /// Applies the name filter. Empty input is ignored. The delegate is added only if missing,
        /// so re-applying only replaces the text and the matcher, then re-filters with every active
        /// filter.
        /// </summary>
        private void applyNameFilter_Click(object sender, RoutedEventArgs e)
        {
            if (!String.IsNullOrEmpty(nameFilterText.Text))
            {
                if (!m_filters.Contains(m_nameFilter))
                {
                    m_filters.Add(m_nameFilter);
                }
                this.ClearCollection();
                m_nameFilterText = nameFilterText.Text.Trim();
                m_filter = new Filter(m_nameFilterText);
                m_tagSource.Filter(m_filters.ToArray());
                this.ExpandToMatches();
            }
        }

        /// <summary>
        /// Applies the type filter the same way as the name filter, except that the text is stored
        /// untrimmed. No Filter object is built; FilterByType compares against the text directly.
        /// </summary>
        private void applyTypeFilter_Click(object sender, RoutedEventArgs e)
        {
            if (!String.IsNullOrEmpty(typeFilterText.Text))
            {
                if (!m_filters.Contains(m_typeFilter))
                {
                    m_filters.Add(m_typeFilter);
                }
                this.ClearCollection();
                m_typeFilterText = typeFilterText.Text;
                m_tagSource.Filter(m_filters.ToArray());
                this.ExpandToMatches();
            }
        }

        /// <summary>
        /// Name predicate used by the tag source. It reads the tag instance name through
        /// UITagSchema.Data as MbrTag and delegates matching to the current m_filter.
        /// </summary>
        private FilterResult FilterByName(SELLELIN.valreNo.EditModel.UISchemas.UISchema entry)
        {
            TagInst ti = ((entry as UITagSchema).Data as MbrTag).TagInst;
            return m_filter.DoFilter(ti.Name, true);
        }

        /// <summary>
        /// Type predicate. A tag matches when its base-type name equals m_typeFilterText, ignoring
        /// case. On a mismatch, children are still searched only for STRUCT tags, since only those
        /// hold members worth testing. For example, with filter "int32", an INT32 tag matches, a
        /// STRUCT tag is not a match but its members are tested, and a FLOAT32 tag is skipped along
        /// with its children.
        /// </summary>
        private FilterResult FilterByType(SELLELIN.valreNo.EditModel.UISchemas.UISchema entry)
        {
            UITagSchema t = entry as UITagSchema;

            FilterResult retResult = new FilterResult() { Match = false, SearchChildren = true };

            if (String.Compare(t.Data.Type.BaseType.ToString(), m_typeFilterText, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
            {
                retResult.Match = true;
            }
            else if ((t.Data.Type.BaseType != BaseType.STRUCT))
            {
                retResult.SearchChildren = false;
            }

            return retResult;
        }

        /// <summary>
        /// Detaches the grid from its source. Callers pair it with ExpandToMatches to rebind after
        /// filtering.
        /// </summary>
        private void ClearCollection()
        {
            tagGrid.HierarchalItemsSource = null;
        }

        /// <summary>
        /// Rebinds the grid to the source's FilteredChildren after Filter or ClearFilter has run.
        /// </summary>
        private void ExpandToMatches()
        {
            tagGrid.HierarchalItemsSource = m_tagSource.FilteredChildren;
        }

        /// <summary>
        /// Opens a value-entry popup typed to the clicked tag's base type and remembers that tag in
        /// currentTag for parseValue. The popup is measured first so DesiredSize is known, then
        /// placed so its bottom-right corner sits at the pointer. For example, a pointer at
        /// (300,200) and a 120x40 box give offsets (180,160).
        /// </summary>
        private void SetValue(object sender, RoutedEventArgs e)
        {
            MenuItem val = sender as MenuItem;
            currentTag = val.DataContext as UITagSchema;
            ValueEditBox mySource = new ValueEditBox(currentTag.Data.Type.BaseType);
            mySource.ValueAccepted += new RoutedEventHandler(parseValue);

            Point p = Mouse.GetPosition(tagGrid);
            mySource.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            mySource.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
            mySource.PlacementTarget = tagGrid;
            mySource.VerticalOffset = p.Y - mySource.DesiredSize.Height;
            mySource.HorizontalOffset = p.X - mySource.DesiredSize.Width;
            mySource.IsOpen = true;
        }


        private void GetValue(object sender, RoutedEventArgs e)
        {
            MenuItem val = sender as MenuItem;
            UITagSchema t = val.DataContext as UITagSchema;
            t.Value = 6;
        }

        /// <summary>
        /// Handles the popup's accepted value. It parses the text into a CLR value according to the
        /// value type, writes it to currentTag, then detaches this handler. Unsupported types throw
        /// ValidationException, and text that does not parse throws from the Parse call.
        /// </summary>
        private void parseValue(object sender, RoutedEventArgs e)
        {
            ValueEditEventArgs args = e as ValueEditEventArgs;
            String value = args.Data;
            object PCValue = null;
            BaseType param1 = args.ValueType;
            switch (param1)
            {
                case BaseType.INT16: PCValue = Int16.Parse(value);
                    break;
                case BaseType.INT32: PCValue = Int32.Parse(value, System.Globalization.CultureInfo.CurrentUICulture);
                    break;
                // Boolean.Parse accepts "true" or "false" in any case; the value is stored as the
                // int 1 or 0.
                case BaseType.BOOL: PCValue = Boolean.Parse(value) ? 1 : 0;
                    break;
                case BaseType.WCHAR: 
                case BaseType.CHAR: PCValue = Char.Parse(value);
                    break;
                case BaseType.FLOAT32: PCValue = Single.Parse(value, System.Globalization.CultureInfo.CurrentUICulture);
                    break;
                case BaseType.FLOAT64: PCValue = Double.Parse(value, System.Globalization.CultureInfo.CurrentUICulture);
                    break;
                case BaseType.INT64: PCValue = Int64.Parse(value, System.Globalization.CultureInfo.CurrentUICulture);
                    break;
                case BaseType.INT8: PCValue = Int16.Parse(value, System.Globalization.CultureInfo.CurrentUICulture);
                    break;
                PCValue = value;
                    break;
                case BaseType.UINT16: PCValue = UInt16.Parse(value, System.Globalization.CultureInfo.CurrentUICulture);
                    break;
                case BaseType.UINT32: PCValue = UInt32.Parse(value, System.Globalization.CultureInfo.CurrentUICulture);
                    break;
                case BaseType.UINT64: PCValue = UInt64.Parse(value, System.Globalization.CultureInfo.CurrentUICulture);
                    break;
                case BaseType.UINT8: PCValue = Byte.Parse(value, System.Globalization.CultureInfo.CurrentUICulture);
                    break;
                default: throw new ValidationException("The type " + args.ValueType.ToString() + " is invalid or not supported!");
            }

            currentTag.Value = PCValue;
            (sender as ValueEditBox).ValueAccepted -= new RoutedEventHandler(parseValue);
        }

        /// <summary>
        /// Menu handler that requests writable for the selected tags.
        /// </summary>
        private void OnSetWriteable(object sender, RoutedEventArgs e)
        {
            CallSetWriteable(sender, e, true);
		}

		/// <summary>
		/// Menu handler that requests read-only for the selected tags.
		/// </summary>
		private void OnSetReadonly(object sender, RoutedEventArgs e)
        {
            CallSetWriteable(sender, e, false);
        }

        /// <summary>
        /// Generates an XSD for exactly one selected tag. The schema is named after the tag type's
        /// struct definition if it has one, otherwise after the tag. The file is written without a
        /// backup and then imported through ViewManager. Cancelling the save dialog returns null,
        /// and then nothing is written.
        /// </summary>
        private void OnGenerateSchema(object sender, RoutedEventArgs e)
        {
            UITagSchema tagSchema = null;
            if (tagGrid.SelectedItems.Count == 1)
            {
                tagSchema = ((tagGrid.SelectedItem as TreeListBoxInfo).DataItem as SELLELIN.valreNo.EditModel.UISchemas.UITagSchema);
            }
            if (tagSchema == null)
            {
                AppContainer.ShowMessageBox("Exactly one tag must be selected to generate a schema.", "Information");
                return;
            }

            FileDlgProperties props = new FileDlgProperties();
            props.CheckFileExists = false;
            props.InitialDirectory = SELLELIN.valreNo.InterfaceControls.Util.GetBaseUserFolder() + "Files\\";
            // Creating the folder first lets the save dialog open in it even on first use;
            // CreateDirectory does nothing if the folder exists.
            Directory.CreateDirectory(props.InitialDirectory);
            props.Filter = "XML Schema Files(*.xsd)|*.XSD";
            props.DefaultExt = "*.xsd";
            props.Title = "Save XML Schema";

            String fileName = SELLELIN.valreNo.InterfaceControls.Util.ShowSaveFileDialog(props);
            if (fileName != null)
            {
                // A non-null StructDef means the type is a user-defined structure, whose name is
                // preferred over the tag's name.
                SELLELIN.valreNo.EditModel.StructDef definition = tagSchema.Data.Type.StructDef;
                XmlDocument docOut;
                if (definition != null)
                {
                    docOut = tagSchema.Data.Type.CreateXSD(definition.Name);
                }
                else
                {
                    docOut = tagSchema.Data.Type.CreateXSD(tagSchema.Name);
                }

                SELLELIN.valreNo.EditModel.Util.WriteXmlDocumentToFile(fileName, docOut, PowerMode.NoBackup);

                ViewManager.ImportXMLSchemaFromFile(fileName);
            }
        }

        /// <summary>
        /// Same flow as OnGenerateSchema, but a JSchema is produced and written as indented JSON
        /// with Newtonsoft's JsonTextWriter.
        /// </summary>
        private void OnGenerateJSONSchema(object sender, RoutedEventArgs e)
        {
            UITagSchema tagSchema = null;
            if (tagGrid.SelectedItems.Count == 1)
            {
                tagSchema = ((tagGrid.SelectedItem as TreeListBoxInfo).DataItem as UITagSchema);
            }
            if (tagSchema == null)
            {
                AppContainer.ShowMessageBox("Exactly one tag must be selected to generate a schema.", "Information");
                return;
            }

            FileDlgProperties props = new FileDlgProperties();
            props.CheckFileExists = false;
            props.InitialDirectory = SELLELIN.valreNo.InterfaceControls.Util.GetBaseUserFolder() + "Files\\";
            Directory.CreateDirectory(props.InitialDirectory);
            props.Filter = "JSON Schema Files(*.json)|*.JSON";
            props.DefaultExt = "*.json";
            props.Title = "Save JSON Schema";

            String fileName = SELLELIN.valreNo.InterfaceControls.Util.ShowSaveFileDialog(props);
            if (fileName != null)
            {
                SELLELIN.valreNo.EditModel.StructDef definition = tagSchema.Data.Type.StructDef;
                JSchema docOut;
                if (definition != null)
                {
					docOut = tagSchema.Data.Type.CreateJsonSchema(definition.Name);
				}
				else
				{
					docOut = tagSchema.Data.Type.CreateJsonSchema(tagSchema.Name);
				}

				// The nested using blocks dispose the JsonWriter and then the StreamWriter, so the
				// file is complete before ImportJSONSchemaFromFile reads it.
				using ( StreamWriter writer = new StreamWriter( fileName ) )
				using ( JsonWriter jwriter = new JsonTextWriter( writer ) )
				{
					jwriter.Formatting = Newtonsoft.Json.Formatting.Indented;
					docOut.WriteTo( jwriter );
				}

				ViewManager.ImportJSONSchemaFromFile( fileName );
            }
        }

         /// <summary>
         /// Sends a writable or read-only change for every selected UITagSchema. The direction is
         /// stored first so WriteableComplete can report it. The busy overlay stays up until
         /// SetTagsWriteable calls WriteableComplete through the given Dispatcher. With nothing
         /// selected, the user is told and no request is sent.
         /// </summary>
         private void CallSetWriteable(object sender, RoutedEventArgs e, bool isWriteable)
        {
            writeableValue = isWriteable;

            if (tagGrid.SelectedItems.Count == 0)
            {
                AppContainer.ShowMessageBox("No tag is selected to modify.",
                             "Information");
                return;
            }

            tagEntryList = new List<SELLELIN.valreNo.EditModel.UISchemas.UITagSchema>();
            // Each selected item is cast to TreeListBoxInfo by the foreach; items whose DataItem
            // is not a UITagSchema are left out.
            foreach (TreeListBoxInfo info in tagGrid.SelectedItems)
            {
                if (info.DataItem is SELLELIN.valreNo.EditModel.UISchemas.UITagSchema)
                {
                    SELLELIN.valreNo.EditModel.UISchemas.UITagSchema tagEntry = info.DataItem as SELLELIN.valreNo.EditModel.UISchemas.UITagSchema;
                    tagEntryList.Add(tagEntry);
                }
            }
            busy.StartBlocking("Saving tag changes...");
            SetWriteable.SetTagsWriteable(tagEntryList, isWriteable,
                                                    new SetWriteable.WriteableCallback(WriteableComplete), Host, Dispatcher);
        }

        /// <summary>
        /// Completion callback for CallSetWriteable: it hides the overlay, reports a failure with a
        /// message that matches the requested direction, and drops the sent list.
        /// </summary>
        private void WriteableComplete(bool success)
        {
            busy.StopBlocking();

            if (!success)
            {
                if (writeableValue)
                {
                    AppContainer.ShowMessageBox("Set tag writeable failed!", "Error");
                }
                else
                {
                    AppContainer.ShowMessageBox("Set tag readonly failed!", "Error");
                }
            }
            tagEntryList = null;
        }

        /// <summary>
        /// Rebuilds the context menu's visibility and enabled states each time it opens. Schema
        /// generation needs exactly one selection whose Data is set. A non-struct also needs
        /// exactly one array dimension, and a struct needs a StructDef. Read-only is offered if any
        /// selected tag is writable and writable if any is not, so a mixed selection shows both.
        /// </summary>
        private void tagGrid_ContextMenuOpened(object sender, RoutedEventArgs e)
        {
            bool enableGenSchema = tagGrid.SelectedItems.Count == 1;
			if ( tagGrid.SelectedItems.Count > 0 )
			{
				bool enableReadOnly = false;
				bool enableWritable = false;

				foreach ( object obj in tagGrid.SelectedItems )
				{
					TreeListBoxInfo info = obj as TreeListBoxInfo;
					if ( info != null )
					{
						UITagSchema tagSchema = info.DataItem as UITagSchema;
						if ( tagSchema.Writeable )
						{
							enableReadOnly = true;
						}
						else
						{
							enableWritable = true;
						}
						if ( tagSchema.Data != null )
						{
							DataType dataType = tagSchema.Data.Type;
							// A non-struct tag whose ArrayDims is null or has more than one
							// dimension gets no schema items. For example, an INT32 tag with
							// ArrayDims of length 1 keeps them, while the same tag with null
							// ArrayDims loses them.
							if ( dataType.ArrayDims == null || dataType.ArrayDims.Length > 1 )
							{
                                if (dataType.BaseType != BaseType.STRUCT)
                                {
                                    enableGenSchema = false;
                                }
							}
                            if( dataType.BaseType == BaseType.STRUCT && dataType.StructDef == null )
                            {
                                enableGenSchema = false;
                            }
						}
						else
						{
							enableGenSchema = false;
						}
					}
				}

				// Edit and delete are shown only for devices that can edit tags. They are enabled
				// only when every selected tag sits directly under the device list, and edit also
				// needs a single selection.
				if ( m_dev != null )
				{
					if ( m_dev.CanEditTags )
					{
                        editTagItem.Visibility = Visibility.Visible;
                        delTagItem.Visibility = Visibility.Visible;
                        if (CanEditDeleteSelectedItems())
                        {
                            if (tagGrid.SelectedItems.Count == 1)
                            {
                                editTagItem.IsEnabled = true;
                            }
                            else
                            {
                                editTagItem.IsEnabled = false;
                            }

                            delTagItem.IsEnabled = true;
                        }
                        else
                        {
                            //Cannot manipulate items
                            editTagItem.IsEnabled = false;
                            delTagItem.IsEnabled = false;
                        }
                    }
                    else
					{
						editTagItem.Visibility = Visibility.Collapsed;
						delTagItem.Visibility = Visibility.Collapsed;
					}
				}
				

				readonlyItem.Visibility = enableReadOnly ? Visibility.Visible : Visibility.Collapsed;
				writableItem.Visibility = enableWritable ? Visibility.Visible : Visibility.Collapsed;
			}
			else // no tags selected
			{
				editTagItem.Visibility = Visibility.Collapsed;
				delTagItem.Visibility = Visibility.Collapsed;
				readonlyItem.Visibility = Visibility.Collapsed;
				writableItem.Visibility = Visibility.Collapsed;
			}

			genXSDItem.Visibility = enableGenSchema ? Visibility.Visible : Visibility.Collapsed;
			genJSONItem.Visibility = enableGenSchema ? Visibility.Visible : Visibility.Collapsed;

			// These items depend only on device capabilities, not on the selection. When m_dev is
			// null they keep whatever visibility they had before.
			if ( m_dev != null )
			{
				newTagItem.Visibility = m_dev.CanEditTags ? Visibility.Visible : Visibility.Collapsed;
				if ( m_dev.CanEnumTags || m_dev.CanEditUDTs )
					separatorItem.Visibility = Visibility.Visible;
				else
				 	separatorItem.Visibility = Visibility.Collapsed;
				refreshTagListItem.Visibility = m_dev.CanEnumTags ? Visibility.Visible : Visibility.Collapsed;
				editUDTsItem.Visibility = m_dev.CanEditUDTs ? Visibility.Visible : Visibility.Collapsed;


			}
		}

        //If any tags in the list are members of a struct, then no edit/delete is allowed
        private bool CanEditDeleteSelectedItems()
        {
            // An empty selection leaves the result true; callers check the selection count
            // separately.
            bool bCanAct = true;
            foreach (object obj in tagGrid.SelectedItems)
            {
				TreeListBoxInfo info = obj as TreeListBoxInfo;
                if (info != null)
                {
                    UITagSchema tagSchema = info.DataItem as UITagSchema;
                    // A parent that is the device schema means the tag is a top-level tag rather
                    // than a struct member.
                    if (tagSchema.Parent is UIDevSchema)
					{
						;
					}
					else
					{
						bCanAct = false;
						break;
					}
                }
            }
            return bCanAct;
        }
        
        private void RefreshTagList_Click( object sender, RoutedEventArgs e )
        {
			// Asks ViewManager to re-read the tag list for the device, identified by the schema's
			// name.
			UIDevSchema tlSchema = m_tagSource;
			ViewManager.UpdateTagList( tlSchema.Name );
		}

        private void EditUDTs_Click(object sender, RoutedEventArgs e)
        {
            // Opens the user-defined-type list for this device, anchored to the current host pane.
            AppContainer.layout.OpenUDTListPane(m_tagSource.Name, m_host);
        }


        /// <summary>
        /// Shows the Tag List help page and records an audit log entry for it through the
        /// appliance's edit handler, with no completion callback.
        /// </summary>
        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SELLELIN.HelpInterface.Help.ShowContextHelp(AppContainer.configWindow, SELLELIN.HelpInterface.ContextIDs.Tag_List);

            string logMsg = "Help Page: Tag List, accessed from Tag List Content page";
            LogMessageEditCommand logCmd = new LogMessageEditCommand(AppContainer.Config.ConfigVersion,
                       SELLELIN.valreNo.EditModel.LogType.AUDIT, logMsg);

            AppContainer.CurAppliance.EditHandler.ExecuteCommand(logCmd, null, Dispatcher, null);
        }

        #region NewTagCommand

        /// <summary>
        /// When the conditions fail, e is left untouched, so the command stays disabled and routing
        /// continues.
        /// </summary>
        private void NewCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (m_dev != null && m_dev.CanEditTags && AppContainer.CheckPermission(Permission.EDIT_DEVTREE))
            {
                e.Handled = true;
                e.CanExecute = true;
            }
        }

        private void NewCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DoNewTag();
        }

        /// <summary>
        /// Opens a modal New Tag pane containing a new tag of the device with an empty name and an
        /// INT32 binary type. The pane is right-aligned one grid width left of the host and
        /// vertically centred on the grid. For example, host Y 100, grid offset 30, pane height 200
        /// and grid height 400 give 100 + 30 - 100 + 200 = 230. The edit content found in the pane
        /// is initialized with the device and no lock.
        /// </summary>
        private void DoNewTag()
        {
            if (m_dev.CanEditTags && AppContainer.CheckPermission(Permission.EDIT_DEVTREE))
            {
                ViewPane contentPane = new ViewPane();
                contentPane.Title = "New Tag";
                contentPane.Serialize = false;
                contentPane.Content = m_dev.CreateNewTag("", new BinaryDataType(BinaryDataType.BinaryBaseType.INT32, 1));

                // The pane must be measured before its DesiredSize is used for centring.
                contentPane.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                Vector offset = VisualUtility.GetOffset(m_host, tagGrid);
                contentPane.XOffset = m_host.XOffset - tagGrid.ActualWidth;
				contentPane.YOffset = m_host.YOffset + offset.Y - contentPane.DesiredSize.Height / 2 + tagGrid.ActualHeight / 2;
                contentPane.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                AppContainer.layout.AddPaneWithoutPositioning(contentPane);
                // The pane is registered with the layout before it is opened as a modal child, and
                // its edit content is located only after that.
                m_host.OpenModalChild(contentPane);
                
                ITagEditContent tagEditContent = contentPane.FindVisualChild<EditContent>() as ITagEditContent;
                if (tagEditContent != null)
                {
                    tagEditContent.Host = contentPane;
                    tagEditContent.Initialize(m_dev, null);
                }
            }
        }

        #endregion

        #region EditTagCommand

        /// <summary>
        /// Edit is allowed only for one selected top-level tag on a device that can edit tags, with
        /// EDIT_DEVTREE permission.
        /// </summary>
        private void EditCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (m_dev != null && m_dev.CanEditTags && tagGrid.SelectedItems.Count == 1 && CanEditDeleteSelectedItems() && AppContainer.CheckPermission( Permission.EDIT_DEVTREE ) )
            {
                e.Handled = true;
                e.CanExecute = true;
            }
        }

        /// <summary>
        /// Only double-clicks that land on a TextBlock start an edit, so clicks on expanders or
        /// scroll bars do not.
        /// </summary>
        private void tagGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is TextBlock)
            {
                DoEditTag();
            }
        }

        private void EditCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DoEditTag();
        }

        /// <summary>
        /// Starts an edit by locking the tag first. After the same device, permission and top-level
        /// checks as the CanExecute handler, it sends a LockCommand for the tag's path
        /// asynchronously with the tag as context. The lock list is kept in Locks for
        /// DoTagEditImpl. The busy overlay stays up until LockComplete runs on the dispatcher.
        /// </summary>
        private void DoEditTag()
        {
            if (m_dev == null || !m_dev.CanEditTags || !AppContainer.CheckPermission( Permission.EDIT_DEVTREE ) )
            {
                return;
            }

            if (!CanEditDeleteSelectedItems())
            {
                return;
            }

            if (tagGrid.SelectedItems.Count > 1)
            {
                AppContainer.ShowMessageBox("Select a single tag to edit.", "Notify");
                return;
            }

            if (tagGrid.SelectedItems.Count == 1)
            {
                TreeListBoxInfo info = tagGrid.SelectedItem as TreeListBoxInfo;
                UITagSchema tag = null;
                if (info != null)
                {
                    tag = info.DataItem as UITagSchema;
                }
                if (tag == null)
                {
                    return;
                }
                // Only member tags (MbrTag data) can be edited; other selections end here without
                // a message.
                if (tag.Data == null || !(tag.Data is SELLELIN.valreNo.EditModel.MbrTag))
                {
                    return;
                }
                busy.StartBlocking("Acquiring locks for edit...");
                LockCommand lockCmd = new LockCommand();
                List<Lock> locks = new List<Lock>();
                locks.Add(new Lock(LockType.Tag, tag.TagInst.Path));
                lockCmd.Locks = locks;
                Locks = locks;

                AppContainer.commClient.SendCommandAsync(lockCmd, tag,
                                             new CommCallback(LockComplete), Dispatcher);
            }
        }

        /// <summary>
        /// Lock reply handler. On success it opens the editor. Any other status is reported as the
        /// tag being locked by another user.
        /// </summary>
        private void LockComplete(CommandResponse resp, object contextObj)
        {
            busy.StopBlocking();
            UITagSchema tag = contextObj as UITagSchema;
            if (resp.Status == CommandResponse.CommandStatus.Success)
            {
                DoTagEditImpl(tag);
            }

            else
            {
                AppContainer.ShowMessageBox("The tag '" + tag.Data.Name + "' is locked by another user.", "Warning");
            }
        }

        /// <summary>
        /// Opens a modal Edit Tag pane for the tag's instance, placed like the New Tag pane, but
        /// only when the device's tag list exists under its configured name. The edit content
        /// receives the lock acquired in DoEditTag.
        /// </summary>
        private void DoTagEditImpl(UITagSchema tag)
        {
            UIDevSchema tagSchema;
            if (AppContainer.Config.TagLists.TryGetValue(m_dev.ConfiguredName, out tagSchema))
            {
                ViewPane contentPane = new ViewPane();
                contentPane.Title = "Edit Tag";
                contentPane.Serialize = false;
                contentPane.Content = tag.TagInst;

                contentPane.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                Vector offset = VisualUtility.GetOffset(m_host, tagGrid);
				contentPane.XOffset = m_host.XOffset - tagGrid.ActualWidth;
				contentPane.YOffset = m_host.YOffset + offset.Y - contentPane.DesiredSize.Height / 2 + tagGrid.ActualHeight / 2;
				contentPane.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                AppContainer.layout.AddPaneWithoutPositioning(contentPane);
               
                m_host.OpenModalChild(contentPane);

                    ITagEditContent tagEditContent = contentPane.FindVisualChild<EditContent>() as ITagEditContent;
                    if (tagEditContent != null)
                    {
                        tagEditContent.Host = contentPane;
                        tagEditContent.Initialize(m_dev, Locks[0]);
                    }
            }
        }


        #endregion

        #region DeleteTagCommand

        /// <summary>
        /// Delete is allowed for one or more selected top-level tags on a device that can edit
        /// tags, with EDIT_DEVTREE permission.
        /// </summary>
        private void DeleteCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (m_dev != null && m_dev.CanEditTags && tagGrid.SelectedItems.Count > 0 && CanEditDeleteSelectedItems() && AppContainer.CheckPermission( Permission.EDIT_DEVTREE ) )
            {
                e.Handled = true;
                e.CanExecute = true;
            }
        }

        private void DeleteCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DoDelTag();
        }

        /// <summary>
        /// Deletes the selected tags in three passes. First, every selected tag found in the
        /// device's TagInsts is checked for references; the first one in use stops everything and
        /// opens a pane listing its users. Then the user must confirm. Finally, each found tag
        /// contributes its delete commands to one composite command, which runs with reference
        /// resolution. Tags not found in TagInsts are skipped in both loops.
        /// </summary>
        private void DoDelTag()
        {
			if ( !m_dev.CanEditTags || !AppContainer.CheckPermission( Permission.EDIT_DEVTREE ) )
			{
				return;
			}

			if ( !CanEditDeleteSelectedItems() )
			{
               return;
            }

            UIDevSchema tagSchema;
            if (tagGrid.SelectedItems.Count > 0 && AppContainer.Config.TagLists.TryGetValue(m_dev.ConfiguredName, out tagSchema))
            {
                List<UITagSchema> tags = new List<UITagSchema>();
                foreach (object obj in tagGrid.SelectedItems)
                {
                    TreeListBoxInfo info = obj as TreeListBoxInfo;
                    if (info != null)
                    {
                        UITagSchema tag = info.DataItem as UITagSchema;
                        tags.Add(tag);
                    }
                }

                foreach (UITagSchema tag in tags)
                {
                    TagInst dataTag;
                    if (m_dev.TagInsts.TryGetValue(tag.Name, out dataTag))
                    {
                        TagInUseVisitor vis = new TagInUseVisitor(dataTag, false);
                        // The visitor walks the whole configuration and records whether, and by
                        // which objects, the tag is used.
                        AppContainer.Config.accept(vis);
                        if (vis.bIsUsed)
                        {
                            AppContainer.ShowMessageBox("The tag '" + dataTag.ShortPath + "' is currently in use.\n" +
                                "You must delete all references to a tag before you can delete it.",
                                "Error", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None);

                            string msg = "Objects using tag '" + dataTag.ShortPath + "'";
                            // The needs-edit pane is placed at the host's position, offset by the
                            // host's minimum width and height, and uses the host's alignment.
                            ViewPane needsEditPane = AppContainer.layout.OpenNeedsEditPane(msg,
                                Host.XOffset + Host.MinWidth, Host.YOffset + Host.MinHeight,
                                Host.HorizontalAlignment, Host.VerticalAlignment);

                            if (needsEditPane.Content is NeedsEditContent)
                            {
                                ((NeedsEditContent)needsEditPane.Content).FillNeedsEditList(vis.usedByList);
                            }
                            return;
                        }
                    }
                }

				MessageBoxResult send = AppContainer.ShowMessageBox("Are you sure you want to delete the selected tags?", "Warning",
                                 MessageBoxButton.YesNo, MessageBoxImage.Warning);
                // The Yes/No box returns Yes or No, and only No cancels here.
                if (send == MessageBoxResult.No)
                {
                    return;
                }

                CompositeEditCommand deleteTags = new CompositeEditCommand(AppContainer.Config.ConfigVersion);
                foreach (UITagSchema tag in tags)
                {
                    TagInst dataTag;
                    if (m_dev.TagInsts.TryGetValue(tag.Name, out dataTag))
                    {
                        m_dev.GetTagInstsToDelete(AppContainer.Config, deleteTags, tag.Name);
                    }
                }
                // If nothing was collected, no command runs and the busy overlay is never shown.
                if (deleteTags.Count > 0)
                {
                    busy.StartBlocking("Deleting tag(s)...");
                    AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences(deleteTags, DeleteTagCompleteCallback, Dispatcher, null);
                }
            }
        }

        /// <summary>
        /// Completion callback for the delete command: it hides the overlay and shows the failure
        /// reason when the status is not Success.
        /// </summary>
        private void DeleteTagCompleteCallback(CommandResponse response, Command cmd, object contextObj)
        {
            busy.StopBlocking();
            if (response.Status != CommandResponse.CommandStatus.Success)
            {
                AppContainer.ShowMessageBox("Delete tag(s) failed!\n" + response.FailureReason, "Error",
                                 MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
            }
        }

        #endregion

        private void openTagStatus_Click( object sender, RoutedEventArgs e )
        {
            // Opens the tag status pane; nothing from this content is passed to it.
            AppContainer.layout.OpenTagStatusPane();
        }
    }
}
