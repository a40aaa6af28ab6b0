/*
 * Lists the project's message paths as transactions, wrapping each in a view model flagged by
 * whether its map paths follow the layout its type expects. The list is rebuilt from
 * AppContainer.Project on load and whenever AppContainer reports a message-path change. That
 * registration is made in the constructor and undone when the hosting pane closes. A
 * new-transaction button pops a context menu whose item tags pick the editor pane to open. A
 * double-click opens the selected transaction by its stored type, and an import appends one path
 * read through NavigationPaneContent.
 */
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.Controls.ViewPaneLibrary;
using System;
using SELLELIN.valreNo.ConfigTool.ViewModels;
using SELLELIN.valreNo.ConfigTool.Dialogs;
using Microsoft.Win32;
using SELLELIN.HelpInterface;

namespace SELLELIN.valreNo.ConfigTool.Content
{
	/// <summary>
	/// Interaction logic for TransactionManager.xaml
	/// </summary>
	public partial class TransactionManager : UserControl, IPaneContent, IKeyContent
	{
		/// <summary>
		/// Backing collection reached through DataContext; UpdateTransactionList clears and refills
		/// it in place rather than replacing it.
		/// </summary>
		ObsConfigObjCollection<TransactionViewModel> transactionList = new ObsConfigObjCollection<TransactionViewModel>();

		ViewPane m_host = null;

		public TransactionManager()
		{
			// Registered before the XAML loads. The matching unregister is in pane_Closed, which
			// is only wired up once Host has been set.
			AppContainer.RegisterForMessagePathNotifications(NotifyTransactionChanges);

			InitializeComponent();
		}

		public InterfaceControls.BusyControl GetBusyControl()
		{
			return busy;
		}

		public ObsConfigObjCollection<TransactionViewModel> TransactionList
		{
			get
			{
				return transactionList; 
			}
			set 
			{
				transactionList = value; 
			}
		}

		#region IPaneContent Members
		public ViewPane Host
		{
			get
			{
				return m_host;
			}
			set
			{
				// Setting the host also subscribes to its Closed event, which is where change
				// notifications are dropped.
				m_host = value;
				m_host.Closed += new RoutedEventHandler(pane_Closed);
			}
		}

		void pane_Closed(object sender, RoutedEventArgs e)
		{
			// Detaches from the host first, then stops listening for message-path changes so a
			// closed pane no longer rebuilds its list.
			m_host.Closed -= new RoutedEventHandler(pane_Closed);

			AppContainer.UnRegisterForMessagePathsNotifications(NotifyTransactionChanges);
		}

		#endregion

		#region IKeyContent Members
		public string[] GetKeyContent()
		{
			// A fixed one-element key that does not depend on any path; CreateKeyContent below
			// wraps a given path in the same one-element shape.
			return new string[] { "TransactionManager" };
		}

		public static string[] CreateKeyContent(string path)
		{
			return new string[] { path };
		}
		#endregion

		public enum TFilter
		{
			None,
			Auto,
			DB,
			IT,
			SQLOnlyDB,
			BiDirectional
		}
		public enum SFilter
		{
			None,
			JSON,
			ANY
		}
		public enum SType
		{
			None,
			OUTGOING,
			RETURN
		}

		#region Event handlers
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			UpdateTransactionList();
			// The list is filled before DataContext is set, so bindings first see the populated
			// collection.
			DataContext = this;
			newTransactionButton.Focus();
		}
		#endregion

		private void NotifyTransactionChanges()
		{
			UpdateTransactionList();
		}

		public void UpdateTransactionList()
		{
			// Rebuilds from scratch: every message path in the project gets a new view model,
			// compatible or not, in project order.
			TransactionList.Clear();
			foreach (MessagePath path in AppContainer.Project.MessagePaths)
			{
				// A path counts as compatible only when its map paths follow the naming that its
				// type expects.
				bool UIcompatible = false;	// Unless proven otherwise.
				switch (path.Type)
				{
				case MessagePathType.BiDirectional:
					// For a path "Orders", MapPath must be "Orders" and ReturnMapPath must be
					// "OrdersReturn".
					if (path.Path == path.MapPath && path.Path + "Return" == path.ReturnMapPath)
					{
						UIcompatible = true;
					}
					break;

				case MessagePathType.FunctionCall:
					// For a path "Orders", the maps must be "Orders\OutgoingMap" and
					// "Orders\ReturnMap".
					if (path.Path + "\\OutgoingMap" == path.MapPath && path.Path + "\\ReturnMap" == path.ReturnMapPath)
					{
						UIcompatible = true;
					}
					break;

				case MessagePathType.SQLSelect:
				case MessagePathType.GetData:
					// These two types are judged by the return map alone, which must equal the
					// path; MapPath is not checked.
					if (path.Path == path.ReturnMapPath)
					{
						UIcompatible = true;
					}
					break;

				default:
					// Every type without its own case, including UniDirectional, SQLInsert and
					// SQLUpdate, is judged by MapPath alone.
					if (path.Path == path.MapPath)
					{
						UIcompatible = true;
					}
					break;

				}

				// Incompatible paths are still listed; the flag makes OpenTransaction show a
				// dialog instead of an editor pane.
				TransactionList.Add(new TransactionViewModel(path,this,UIcompatible));
			}
		}

		#region Event handlers
		void NewTransaction_Click(object sender, RoutedEventArgs e)
		{
			// Once AppContainer reports the path limit, the handler refuses before any menu is
			// built.
			if (AppContainer.MaxPathLimitReached())
			{
				AppContainer.ShowMessageBox("Maximum transaction limit has been reached.");
				return;
			}

			// Set up urls
			Uri app_base = new Uri(new Uri("pack://application:,,,/"), Application.Current.StartupUri);
			// Image URIs take the scheme and host of the startup URI, resolved against the pack
			// application base, with /Images/<name>.png appended.
			Uri arrow_path = new Uri(app_base.Scheme + "://" + app_base.DnsSafeHost + "/Images/OutArrow.png", UriKind.RelativeOrAbsolute);
			
			BitmapImage outarrow = new BitmapImage();
			outarrow.BeginInit();
			outarrow.UriSource = arrow_path;
			// Decoding straight to 40 by 20 pixels keeps only the small bitmap in memory; the
			// in-out arrow below decodes at 40 by 30.
			outarrow.DecodePixelHeight = 20;
			outarrow.DecodePixelWidth = 40;
			outarrow.EndInit();
			
			arrow_path = new Uri(app_base.Scheme + "://" + app_base.DnsSafeHost + "/Images/InArrow.png", UriKind.RelativeOrAbsolute);
			BitmapImage inarrow = new BitmapImage();
			inarrow.BeginInit();
			inarrow.UriSource = arrow_path;
			inarrow.DecodePixelHeight = 20;
			inarrow.DecodePixelWidth = 40;
			inarrow.EndInit();

			arrow_path = new Uri(app_base.Scheme + "://" + app_base.DnsSafeHost + "/Images/InOutArrow.png", UriKind.RelativeOrAbsolute);
			BitmapImage inoutarrow = new BitmapImage();
			inoutarrow.BeginInit();
			inoutarrow.UriSource = arrow_path;
			inoutarrow.DecodePixelHeight = 30;
			inoutarrow.DecodePixelWidth = 40;
			inoutarrow.EndInit();

			// A new menu is built on every click. Each item's Tag names the pane to open, and all
			// items share TransactionTypeSelectComplete.
			ContextMenu QTypeMenu = new ContextMenu();

			MenuItem qtype = new MenuItem();
			qtype.Header = "New DB Insert Transaction";
			qtype.Tag = "DBInsert";
			qtype.Click += new RoutedEventHandler(TransactionTypeSelectComplete);
			qtype.Icon = new Image() { Source = outarrow };
			QTypeMenu.Items.Add(qtype);

			qtype = new MenuItem();
			qtype.Header = "New DB Update Transaction";
			qtype.Tag = "DBUpdate";
			qtype.Click += new RoutedEventHandler(TransactionTypeSelectComplete);
			qtype.Icon = new Image() { Source = outarrow };
			QTypeMenu.Items.Add(qtype);

			qtype = new MenuItem();
			qtype.Header = "New DB Select Transaction";
			qtype.Tag = "DBSelect";
			qtype.Click += new RoutedEventHandler(TransactionTypeSelectComplete);
			qtype.Icon = new Image() { Source = inarrow };
			QTypeMenu.Items.Add(qtype);

			QTypeMenu.Items.Add(new Separator());

			qtype = new MenuItem();
			qtype.Header = "New Procedure/Function Transaction";
			qtype.Tag = "FuncCall";
			qtype.Click += new RoutedEventHandler(TransactionTypeSelectComplete);
			qtype.Icon = new Image() { Source = inoutarrow };
			QTypeMenu.Items.Add(qtype);

			QTypeMenu.Items.Add(new Separator());

			qtype = new MenuItem();
			qtype.Header = "New Outbound Transaction";
			qtype.Tag = "Outbound";
			qtype.Click += new RoutedEventHandler(TransactionTypeSelectComplete);
			qtype.Icon = new Image() { Source = outarrow };
			QTypeMenu.Items.Add(qtype);

			qtype = new MenuItem();
			qtype.Header = "New Inbound Transaction";
			qtype.Tag = "Inbound";
			qtype.Click += new RoutedEventHandler(TransactionTypeSelectComplete);
			qtype.Icon = new Image() { Source = inarrow };
			QTypeMenu.Items.Add(qtype);

			qtype = new MenuItem();
			qtype.Header = "New Bi-Directional Transaction";
			qtype.Tag = "BiDir";
			qtype.Click += new RoutedEventHandler(TransactionTypeSelectComplete);
			qtype.Icon = new Image() { Source = inoutarrow };
			QTypeMenu.Items.Add(qtype);

			qtype = new MenuItem();
			qtype.Header = "New Get Data Transaction";
			qtype.Tag = "GetData";
			qtype.Click += new RoutedEventHandler(TransactionTypeSelectComplete);
			qtype.Icon = new Image() { Source = inarrow };
			QTypeMenu.Items.Add(qtype);

			QTypeMenu.PlacementTarget = newTransactionButton;
			QTypeMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
			// Opening the menu ends this handler; the user's choice arrives later through the
			// chosen item's Click.
			QTypeMenu.IsOpen = true;
		}

		void TransactionTypeSelectComplete(object sender, RoutedEventArgs e)
		{
			(sender as MenuItem).Click -= new RoutedEventHandler(TransactionTypeSelectComplete);

			// The handler is removed from the clicked item before dispatch. The Tag set in
			// NewTransaction_Click picks the pane, and an unknown or missing tag returns without
			// opening anything.
			switch ((sender as MenuItem).Tag as string)
			{
			case "DBInsert":
				AppContainer.layout.OpenNewDBInsertTransactionPane();
				break;

			case "DBUpdate":
				AppContainer.layout.OpenNewDBUpdateTransactionPane();
				break;

			case "DBSelect":
				AppContainer.layout.OpenNewDBSelectTransactionPane();
				break;

			case "FuncCall":
				AppContainer.layout.OpenNewProcTransactionPane();
				break;

			case "Outbound":
				AppContainer.layout.OpenNewAppOutboundTransactionPane();
				break;

			case "Inbound":
				AppContainer.layout.OpenNewAppInboundTransactionPane();
				break;

			case "BiDir":
				AppContainer.layout.OpenNewAppBiDirTransactionPane();
				break;
			
			case "GetData":
				AppContainer.layout.OpenNewAppGetDataTransactionPane();
				break;

			default:
				return;
			}
		}

		void transaction_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Uses the list box's selection rather than the event source, so a double-click with
			// nothing selected does nothing.
			if (transactionListBox.SelectedItem is TransactionViewModel)
			{
				OpenTransaction(transactionListBox.SelectedItem as TransactionViewModel);
			}
		}
		#endregion

		/// <summary>
		/// Static, so it can be called without a TransactionManager; it needs only the view model's
		/// stored path, type and compatibility flag.
		/// </summary>
		public static void OpenTransaction(TransactionViewModel transaction)
		{
			// Paths flagged incompatible by UpdateTransactionList get an explanatory dialog and no
			// editor pane.
			if (!transaction.UI50Compatible)
			{
				AppContainer.ShowDialog(new NonUI50Compatible(transaction.m_Transaction), "Transaction Compatibility");
				return;
			}

			// Each stored type opens its own editor pane by path, and any type without a case
			// opens nothing.
			switch (transaction.m_Transaction.Type)
			{
			case MessagePathType.SQLInsert:
				AppContainer.layout.OpenDBInsertTransactionPane(transaction.m_Transaction.Path, true);
				break;

			case MessagePathType.SQLUpdate:
				AppContainer.layout.OpenDBUpdateTransactionPane(transaction.m_Transaction.Path, true);
				break;

			case MessagePathType.SQLSelect:
				AppContainer.layout.OpenDBSelectTransactionPane(transaction.m_Transaction.Path, true);
				break;

			case MessagePathType.FunctionCall:
				AppContainer.layout.OpenProcTransactionPane(transaction.m_Transaction.Path, true);
				break;

			// One stored type serves both directions; an automation source schema means outbound,
			// any other means inbound.
			case MessagePathType.UniDirectional:
				if (transaction.m_Transaction.Map.SrcSchemaType == SchemaType.Automation)
				{
					AppContainer.layout.OpenAppOutboundTransactionPane(transaction.m_Transaction.Path, true);
				}
				else
				{
					AppContainer.layout.OpenAppInboundTransactionPane(transaction.m_Transaction.Path, true);
				}
				break;

			case MessagePathType.BiDirectional:
				AppContainer.layout.OpenAppBiDirTransactionPane(transaction.m_Transaction.Path, true);
				break;

			case MessagePathType.GetData:
				AppContainer.layout.OpenAppGetDataTransactionPane(transaction.m_Transaction.Path, true);
				break;

			default:
				break;
			}
		}
		#region HelpCommand Handler
		public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Shows the transactions help topic, with the configuration window as owner.
			Help.ShowContextHelp(AppContainer.configWindow, ContextIDs.Transactions);
		}
		#endregion

		private void ImportTransactionButton_OnClick(object sender, RoutedEventArgs e)
		{
			string errorMessage;
			// On failure ImportMessagePath returns null and supplies the reason through
			// errorMessage, which is shown as an exclamation box.
			var inPath = NavigationPaneContent.ImportMessagePath(out errorMessage);
			if (inPath == null)
			{
				AppContainer.ShowMessageBox(errorMessage, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
				return;
			}
			// The imported path is flagged compatible without the map-path checks and appended
			// directly, without rebuilding the list.
			var viewModel = new TransactionViewModel(inPath, this, true);
			TransactionList.Add(viewModel);
		}
	}
}
