/*
 * Lists the project's adapters, except one named "Automation", as view models, and lets the user
 * create, open or import them. The list is rebuilt from AppContainer.Project on load and each time
 * the adapter notification registered in the constructor fires. That registration lasts until the
 * hosting pane closes. Creating goes through a drop-down menu whose item tags pick the layout
 * method for a new adapter pane. Importing parses XML, builds an adapter and hands its creation
 * commands to the edit command handler.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Xml;

using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.Tools;
using SELLELIN.valreNo.ConfigTool.MenuBar;
using SELLELIN.valreNo.ConfigTool.ViewModels;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.EditModel.Visitors;
using SELLELIN.valreNo.InterfaceControls;
using SELLELIN.HelpInterface;

namespace SELLELIN.valreNo.ConfigTool.Content
{
	public partial class DBAppManager : UserControl, IPaneContent, IKeyContent
	{
		/// <summary>
		/// Registers for notifications before the controls exist; unregistering happens only in
		/// pane_Closed, which is hooked up when Host is set.
		/// </summary>
		public DBAppManager()
		{
			AppContainer.RegisterForAdapterNotifications(NotifyAdapterChanges);
			InitializeComponent();
		}

		public BusyControl GetBusyControl()
		{
			return busy;
		}

		private ViewPane m_host;
		private ObsConfigObjCollection<DBAppViewModel> dbAppList = new ObsConfigObjCollection<DBAppViewModel>();

		[SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays", Justification = "Required for notify binding.")]
		public ObsConfigObjCollection<DBAppViewModel> DBAppList
		{
			get { return dbAppList; }
			set { dbAppList = value; }
		}

		#region pane implementation
		public ViewPane Host
		{
			get { return m_host; }
			// Hooks pane_Closed so the registration made in the constructor is released when the
			// pane closes.
			set
			{
				m_host = value;
				m_host.Closed += pane_Closed;
			}
		}

		private void pane_Closed(object sender, RoutedEventArgs e)
		{
			m_host.Closed -= pane_Closed;
			AppContainer.UnRegisterForAdapterNotifications(NotifyAdapterChanges);
		}

		public string[] GetKeyContent()
		{
			return new string[] { "DBAppManager" };
		}

		public static string[] CreateKeyContent(string path)
		{
			return new string[] { path };
		}

		#endregion

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			// The list is filled before DataContext is set to this control, so the XAML bindings
			// first resolve against a filled DBAppList.
			UpdateDBAppList();

			// Bind the viewmodel I am management (ME) to the UI
			this.DataContext = this;

			newDBAppButton.Focus();
		}

		private void NotifyAdapterChanges()
		{
			UpdateDBAppList();
		}

		/// <summary>
		/// Rebuilds the whole list on every call, making fresh view models for every adapter; only
		/// a name exactly equal to "Automation" (case-sensitive) is left out.
		/// </summary>
		public void UpdateDBAppList()
		{
			DBAppList.Clear();
			foreach (Adapter adapter in AppContainer.Project.Adapters)
			{
				if (adapter.Name != "Automation")
				{
					DBAppList.Add(new DBAppViewModel(adapter, this));
				}
			}
		}

		private void NewDBApp_Click(object sender, RoutedEventArgs e)
		{
			// The limit is checked before any menu is built, so no adapter type can be picked once
			// the limit is reached.
			if (AppContainer.MaxAdapterLimitReached(null, "create"))
			{
				AppContainer.ShowMessageBox("Maximum database/application limit has been reached.");
				return;
			}

			// A temporary parent item named NewAdapterMenuItem is handed to FillNewAdapterMenu;
			// its children are then lifted to the top level so the choices show without a submenu.
			ContextMenu menu = new ContextMenu();
			MenuItem menuItem = new MenuItem();
			menuItem.Name = "NewAdapterMenuItem";
			menu.Items.Add(menuItem);
			MenuController.FillNewAdapterMenu(menu);
			// Items are copied out and both collections cleared before re-adding, because a WPF
			// element still owned by one ItemsControl cannot be added to another.
			object[] items = new object[menuItem.Items.Count];
			menuItem.Items.CopyTo(items, 0);
			menu.Items.Clear();
			menuItem.Items.Clear();
			foreach (object item in items)
			{
				menu.Items.Add(item);
			}
			menu.PlacementTarget = newDBAppButton;
			menu.Placement = PlacementMode.Bottom;
			menu.IsOpen = true;
		}

		/// <summary>
		/// Unhooks itself from the clicked item first, then maps the item's Tag to the layout
		/// method that opens that adapter type's new pane; a Tag matching no case does nothing.
		/// </summary>
		private void DBAppTypeSelectComplete(object sender, RoutedEventArgs e)
		{
			(sender as MenuItem).Click -= DBAppTypeSelectComplete;
			switch ((sender as MenuItem).Tag as string)
			{
				case "Oracle":
					{
						AppContainer.layout.OpenNewOracleAdapterPane();
						break;
					}
				case "MSSQL":
					{
						AppContainer.layout.OpenNewMSSQLAdapterPane();
						break;
					}
				case "MySQL":
					{
						AppContainer.layout.OpenNewMySQLAdapterPane();
						break;
					}
				case "PostgreSql":
					{
						AppContainer.layout.OpenNewPostgreSqlAdapterPane();
						break;
					}
				case "iDB2":
					{
						AppContainer.layout.OpenNewiDB2AdapterPane();
						break;
					}
				case "zDB2":
					{
						AppContainer.layout.OpenNewzDB2AdapterPane();
						break;
					}
				case "DB2":
					{
						AppContainer.layout.OpenNewDB2AdapterPane();
						break;
					}
				case "CouchDB":
					{
						AppContainer.layout.OpenNewCouchDBAdapterPane();
						break;
					}
				case "MongoDB":
					{
						AppContainer.layout.OpenNewMongoDBAdapterPane();
						break;
					}
				case "Access/Excel":
					{
						AppContainer.layout.OpenNewAccessAdapterPane();
						break;
					}
				case "JMS":
					{
						AppContainer.layout.OpenNewJMSAdapterPane();
						break;
					}
				case "JMSOWL":
					{
						AppContainer.layout.OpenNewJMSOWLAdapterPane();
						break;
					}
				case "JMSAMQ":
					{
						AppContainer.layout.OpenNewJMSAMQAdapterPane();
						break;
					}
				case "JMSXMS":
					{
						AppContainer.layout.OpenNewJMSXMSAdapterPane();
						break;
					}
				case "WMQ":
					{
						AppContainer.layout.OpenNewWMQAdapterPane();
						break;
					}
				case "MQTT":
					{
						AppContainer.layout.OpenNewMqttAdapterPane();
						break;
					}
				case "MSMQ":
					{
						AppContainer.layout.OpenNewMSMQAdapterPane();
						break;
					}
				case "TCP":
					{
						AppContainer.layout.OpenNewTCPAdapterPane();
						break;
					}
				case "WebService":
					{
						AppContainer.layout.OpenNewWSAdapterPane();
						break;
					}
				case "WebServiceClient":
					{
						AppContainer.layout.OpenNewWSClientAdapterPane();
						break;
					}
				case "RESTWebService":
					{
						AppContainer.layout.OpenNewRESTWSAdapterPane();
						break;
					}
				case "RESTWebServiceClient":
					{
						AppContainer.layout.OpenNewRESTWSClientAdapterPane();
						break;
					}
				case "RESTClient":
					{
						AppContainer.layout.OpenNewRESTClientAdapterPane();
						break;
					}
				case "Email":
					{
						// The argument is the opposite of the license check: false when SMTP is
						// licensed, true when it is not.
						if (AppContainer.LicenseActivation.IsSmtpLicensed(false))
						{
							AppContainer.layout.OpenNewSmtpAdapterPane(false);
						}
						else
						{
							AppContainer.layout.OpenNewSmtpAdapterPane(true);
						}
						break;
					}
				case "FTP":
					{
						AppContainer.layout.OpenNewFtpAdapterPane();
						break;
					}
			}
		}

		private void dbApp_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Uses the list's selected item rather than the item under the mouse, so nothing opens
			// when nothing is selected.
			if (dbAppListBox.SelectedItem is DBAppViewModel)
			{
				DBAppViewModel viewModel = dbAppListBox.SelectedItem as DBAppViewModel;
				AppContainer.layout.OpenAdapterPane(viewModel.m_Adapter, true);
			}
		}

		public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			HelpInterface.Help.ShowContextHelp(AppContainer.configWindow, HelpInterface.ContextIDs.Databases_Applications);
		}

		#region Adapter Import and Export

		private void importDBAppButton_Click(object sender, RoutedEventArgs e)
		{
			string error;
			// A null result with an empty error, as when no document comes back from the dialog,
			// shows no message because AdapterInvalid ignores empty text.
			Adapter importedAdapter = ImportAdapter(out error);
			if (importedAdapter == null)
			{
				AdapterInvalid(error);
				return;
			}
			DBAppList.Add(new DBAppViewModel(importedAdapter, this));
		}

		/// <summary>
		/// Imports the Adapter
		/// </summary>
		/// <param name="error">an error message if the file contains an error, otherwise empty string</param>
		/// <returns>returns the imported adapter, or null if the import failed</returns>
		public static Adapter ImportAdapter(out string error)
		{
			// error starts empty so paths that return without an error report nothing; a null doc
			// skips all steps and returns null.
			error = "";
			Adapter adapter = null;
			String doc = NavigationPaneContent.ShowImportDialog("Adapter");
			XmlDocument xDoc = new XmlDocument();
			if (doc != null)
			{
				doc = Project.ChangeProjectNameInPaths(doc, AppContainer.Project.Name);
				try
				{
					xDoc.LoadXml(doc);
				}
				catch (XmlException ex)
				{
					error = ex.Message;
					return null;
				}
				XmlElement tsConfig = xDoc.SelectSingleNode("TSConfig") as XmlElement;
				// The Adapter element may sit under a TSConfig root or be the root itself; a bare
				// name matches only a child of the context node, so deeper Adapter elements are
				// not found.
				XmlNode adapterElement = tsConfig != null ? tsConfig.SelectSingleNode("Adapter") : xDoc.SelectSingleNode("Adapter");
				if (adapterElement == null)
				{
					error = "The document does not contain an adapter element.";
					return null;
				}

				if (!EditModel.Util.VerifyXMLDoc(xDoc, out error))
				{
					return null;
				}

				if (AppContainer.MaxAdapterLimitReached(adapter, "import"))
				{
					error = "Max adapter limit reached.  Import aborted.";
					return null;
				}
				ConfigObjectFactory factory = new UIConfigObjectFactory();
				adapter = factory.CreateAdapter(AppContainer.Project, adapterElement as XmlElement);
				// A blank name is built from the runtime type name: for a type named
				// X.Adapters.FooAdapter, startIndex falls just after "Adapters." and endIndex at
				// the last "Adapter", giving "Foo_1".
				if (string.IsNullOrWhiteSpace(adapter.Name))
				{
					//use the type to create a name for the Adapter
					string type = adapter.GetType().ToString() ?? ".UnknownAdapter";
					int startIndex = type.IndexOf("Adapters.") + "Adapters.".Length;
					int endIndex = type.LastIndexOf("Adapter");
					//Need an intial name, so that the GetUniqueName call works properly
					adapter.Name = type.Substring(startIndex, endIndex - startIndex) + "_1";
				}
				// GetUniqueName is given the project's name-in-use check, so a taken name is
				// swapped before any commands are built.
				string validName = StringUtility.GetUniqueName(adapter.Name, AppContainer.Project.CheckForAdapterNameUsed);
				adapter.Name = validName;
				// The visitor walks the adapter and collects its creation commands in
				// compositeCmd; the project name and project are set before accept so they are in
				// place during the walk.
				CreateProjectCmdsVisitor cmdsVisitor = new CreateProjectCmdsVisitor(AppContainer.Config);
				cmdsVisitor.ProjectName = AppContainer.Project.Name;
				cmdsVisitor.SetProject(adapter.Project);
				adapter.accept(cmdsVisitor);
				// The callback runs through the application dispatcher and only shows a message on
				// a duplicate or failure; the adapter is returned whatever the command's later
				// outcome.
				AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences(cmdsVisitor.compositeCmd, (response, command, context) =>
					{
						switch (response.Status)
						{
							case CommandResponse.CommandStatus.Success:
								break;
							case CommandResponse.CommandStatus.ObjectAlreadyExists:
								AppContainer.ShowMessageBox("Adapter already exists! Try import again.", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
								break;
							default:
								AppContainer.ShowMessageBox("Import Adapter failed!", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
								break;
						}
					}, Application.Current.Dispatcher, null);

			}
			return adapter;
		}

		private void AdapterInvalid(string error)
		{
			if (!String.IsNullOrEmpty(error))
			{
				AppContainer.ShowMessageBox(error, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
			}
		}

		#endregion

	}
}
