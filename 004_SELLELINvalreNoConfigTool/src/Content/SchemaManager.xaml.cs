/*
 * Lists the project's UI schemas, optionally only the JSON ones, and lets the user import a schema
 * of a chosen type or open one for viewing. The constructor registers for UI schema notifications,
 * so the list rebuilds whenever schemas change. The host pane's Closed event removes that
 * registration and calls the optional closed callback. For that reason the Host setter needs a
 * non-null pane. SetSelectedSchema forwards a path to the parent transaction with the schema type
 * fixed at construction.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.ConfigTool.ViewModels;
using SELLELIN.Tools;
using SELLELIN.valreNo.InterfaceControls;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.ConfigTool.Layout;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.ConfigTool.Content
{
	/// <summary>
	/// Interaction logic for SchemaManager.xaml
	/// </summary>
	public partial class SchemaManager : UserControl, IPaneContent
	{
		private TransactionManager.SFilter m_schemaFilter;
		private TransactionManager.SType m_schemaType;

		public ITransaction m_parent;
		/// <summary>
		/// Path whose entry UpdateSchemaList marks as selected on each rebuild.
		/// </summary>
		public string SelectedSchemaPath = "";

		private Action m_notifyClosed;

		ObsConfigObjCollection<SchemaViewModel> schemaList = new ObsConfigObjCollection<SchemaViewModel>();
		private ViewPane m_host;

		public SchemaManager(ITransaction parent, TransactionManager.SFilter schemaFilter, TransactionManager.SType schemaType)
		{
			// (Re-)Register for UISchema notification
			AppContainer.RegisterForUISchemaNotifications(NotifyUISchemaChanges);


			m_parent = parent;
			m_schemaFilter = schemaFilter;
			m_schemaType = schemaType;

			this.InitializeComponent();
		}

		public SELLELIN.valreNo.InterfaceControls.BusyControl GetBusyControl()
		{
			return busy;
		}

		public ObsConfigObjCollection<SchemaViewModel> SchemaList
		{
			get { return schemaList; }
			set { schemaList = value; }
		}

		public void RegisterNotifyClosed(Action notifyClosed)
		{
			m_notifyClosed = notifyClosed;
		}

		public ViewPane Host
		{
			get
			{
				return m_host;

			}
			set
			{
				m_host = value;
				m_host.Closed += new RoutedEventHandler(pane_Closed);
			}
		}

		void pane_Closed(object sender, RoutedEventArgs e)
		{
			// Dropping both the handler and the notification registration stops a closed manager
			// from being rebuilt on later schema changes.
			m_host.Closed -= new RoutedEventHandler(pane_Closed);

			// Unregister for UISchema notification
			AppContainer.UnRegisterForUISchemaNotifications(NotifyUISchemaChanges);
			if (m_notifyClosed != null)
				m_notifyClosed();

		}

		public void SetSelectedSchema(string selectedSchema)
		{
			m_parent.SetSchema(selectedSchema, m_schemaType);
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			UpdateSchemaList();

			// Makes the XAML bindings resolve against this control's own properties, such as
			// SchemaList.
			this.DataContext = this;

			importSchemaButton.Focus();
		}

		void NotifyUISchemaChanges()
		{
			UpdateSchemaList();
		}

		public void UpdateSchemaList()
		{
			// Rebuilds from scratch in project order, so every view model and its Selected state
			// is created anew on each call.
			SchemaList.Clear();
			SchemaViewModel svm;
			foreach (UISchema schema in AppContainer.Project.UISchemas)
			{
				svm = null;
				// With the JSON filter, only schemas of JSON type are added; any other filter
				// value adds every schema.
				if (m_schemaFilter == TransactionManager.SFilter.JSON)
				{
					// The two enums are compared through their numeric values.
					if ((int)schema.SchemaType == (int)SELLELIN.valreNo.EditModel.UISchemas.SchemaType.JSON)
					{
						svm = new SchemaViewModel(schema, this);
						SchemaList.Add(svm);
                    }
				}
				else
				{
					svm = new SchemaViewModel(schema, this);
					SchemaList.Add(svm);
				}


				// svm stays null for a filtered-out schema, so only a listed schema can be marked
				// selected.
				if (svm != null && schema.Path == SelectedSchemaPath)
				{
					svm.Selected = true;
				}
			}
		}

		void ImportSchema_Click(object sender, RoutedEventArgs e)
		{
			SchemaTypeDialog stdlg = new SchemaTypeDialog(SchemaNameComplete, null);
			ViewPane newPane = new ViewPane();
			newPane.Title = "Select Schema Type";
			newPane.HorizontalAlignment = HorizontalAlignment.Center;
			newPane.VerticalAlignment = VerticalAlignment.Center;
			newPane.Content = stdlg;
			stdlg.Host = newPane;
			AppContainer.layout.AddPaneWithoutPositioning(newPane);
		}
		private void SchemaNameComplete(bool OK, SchemaType type, object contextObj)
		{
			// Nothing is imported when the type dialog was cancelled or the appliance is no longer
			// active.
			if (!OK || !AppContainer.CurAppliance.IsActive)                                       // cancel dialog or close application with 'X'
				return;

			switch (type)
			{
				case SchemaType.ASCII:
					ViewManager.ImportAsciiSchema();
					break;

				case SchemaType.Binary:
					ViewManager.ImportBinarySchema();
					break;

				case SchemaType.XML:
					ViewManager.ImportXMLSchema();
					break;

				case SchemaType.JSON:
					ViewManager.ImportJSONSchema();
					break;
			}
			// Refreshes after an import so the new schema appears even if no notification arrives.
			UpdateSchemaList();
		}

		private void schema_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Double-click opens the selected schema in a generic schema pane; any other selected
			// item is ignored.
			if (schemaListBox.SelectedItem is SchemaViewModel)
			{
				SchemaViewModel svm = schemaListBox.SelectedItem as SchemaViewModel;
				if (svm != null && svm.m_UISchema != null)
				{
					AppContainer.layout.OpenGenericSchemaPane(svm.m_UISchema);
				}
			}
		}

		void SelectSchemaControl_Checked(object sender, RoutedEventArgs e)
		{

		}

		void SelectSchemaControl_Unchecked(object sender, RoutedEventArgs e)
		{

		}

		/// <summary>
		/// Get Export button on a given schema name
		/// </summary>
		/// <param name="schemaName"></param>
		/// <returns></returns>
		public UIElement GetExportButton(string schemaName)
		{
			// Scans the list items for the template text block whose text equals schemaName and
			// returns that item's export button. Items without a generated container are skipped,
			// and null is returned when nothing matches.
			foreach (object itm in schemaListBox.ItemsSource)
			{
				ListBoxItem lbItem = schemaListBox.ItemContainerGenerator.ContainerFromItem(itm) as ListBoxItem;
				if (lbItem == null)
					continue;
				ContentPresenter cp = VisualUtility.FindVisualChild<ContentPresenter>(lbItem);
				if (cp == null)
					continue;
				DataTemplate dt = cp.ContentTemplate;
				// Template names are looked up in each content presenter's template namescope, not
				// in this control's own namescope.
				TextBlock tb = (TextBlock)dt.FindName("SchemaNameControl", cp);
				if (tb != null && tb.Text == schemaName)
				{
					return (Button)dt.FindName("SchemaExportButton", cp);
				}
			}
			return null;
		}

		public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			SELLELIN.HelpInterface.Help.ShowContextHelp(AppContainer.configWindow, SELLELIN.HelpInterface.ContextIDs.Select_Schema);
		}
	}
}
