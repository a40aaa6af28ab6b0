/*
 * Builds the main menu bar's behaviour. It tracks the connection mode, opens and closes the
 * docking panes, and exports cross references. It fills the "New" submenus from license checks.
 * Most handlers pass straight through to the static AppContainer, its layout pane manager and its
 * config window. Shared state is the mode field, the cached navigation and automation panes, and
 * the style flags. When the 5.0 style is active and panes are not kept open, any assignment to
 * NavPane closes the navigation pane through the private NavPageChanged delegate. ProjectLoaded
 * must run after a project exists, because it subscribes the log folders to AppContainer.Project
 * and rebuilds the adapter list.
 */
using SELLELIN.valreNo.ConfigTool.Layout;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Visitors;
using SELLELIN.valreNo.InterfaceControls;
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Reflection;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.ConfigTool.Content;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Security;
using SELLELIN.valreNo.ConfigTool.Dialogs;
using System.ComponentModel;
using SELLELIN.Tools;
using System.Collections.Generic;
using System.Threading;
using SELLELIN.valreNo.EditModel.ManagerObjects;
using System.Diagnostics;

namespace SELLELIN.valreNo.ConfigTool.MenuBar
{
    /// <summary>
    /// Interaction logic for MenuController.xaml
    /// </summary>
    public partial class MenuController : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Private delegate used as an internal event. It is raised only by the NavPane setter, and
        /// its one handler is attached in the constructor.
        /// </summary>
        private PropertyChangedEventHandler NavPageChanged;
        /// <summary>
        /// Backing field for NavPane. AssignNavPane refreshes it from the active page, and
        /// viewNavigationPane_Click sets it when opening a pane.
        /// </summary>
        private ViewPane _navPane;
        /// <summary>
        /// Every assignment raises NavPageChanged, including one that sets null or the same pane
        /// again. In the 5.0 style with panes not kept open, this closes the pane that was just
        /// stored.
        /// </summary>
        ViewPane NavPane
        {
            get => _navPane;
            set
            {
                _navPane = value;
                NavPageChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NavPane)));
            }
        }
        /// <summary>
        /// Cached automation pane, refreshed only by AssignNavPane. Opening the pane from the View
        /// menu does not store it here, so it stays stale until the menu is opened again or the
        /// active page changes.
        /// </summary>
        public ViewPane automationPane;
        /// <summary>
        /// Current connection mode. It starts at the enum's default value, and GotoOnlineMode and
        /// GotoCloseMode change it.
        /// </summary>
        private ConfigType m_mode;

        /// <summary>
        /// Returns the active page's open panes sorted by title, or null on any failure. A missing
        /// page throws inside the try. A pane collection that is not a ViewPane[] casts to null, so
        /// Array.Sort throws. ViewSubmenuOpened treats null as "disable the list".
        /// </summary>
        public ViewPane[] OpenPanes
        {
            get
            {
                try
                {
                    ViewPane[] open = AppContainer.layout.ActivePage.OpenPanes as ViewPane[];
                    // The sort works on the returned array itself, so the menu shows panes
                    // alphabetically. For example, "Audit Log" comes before "System Log".
                    Array.Sort(open, new Comparison<ViewPane>(ComparePanes));
                    return open;
                }
                catch (Exception) { return null; }
            }
        }

        /// <summary>
        /// Takes the array by ref so that the caller's variable is replaced by the filtered copy.
        /// If the style check fails, the array is left untouched.
        /// </summary>
        private void FixNavPaneVisibility(ref ViewPane[] openPanes)
        {
            if (IsUI50Style && !LeavePanesOpen)
            {
                List<ViewPane> result = new List<ViewPane>(openPanes.Length);
                foreach (ViewPane pane in openPanes)
                {
                    // Panes are matched by the exact title text. Each matching pane is closed and
                    // dropped, and every other pane keeps its order.
                    if (pane.Title != "Navigation Pane")
                        result.Add(pane);
                    else
                        pane.Close();
                }
                openPanes = result.ToArray();
            }
        }
        /// <summary>
        /// Comparison used by OpenPanes. string.Compare orders titles culture-sensitively, and a
        /// null title sorts before any text.
        /// </summary>
        public int ComparePanes(ViewPane pane1, ViewPane pane2)
        {
            return string.Compare(pane1.Title, pane2.Title);
        }

        // property changed notification
        public event PropertyChangedEventHandler PropertyChanged;

        // helper for property changed
        private void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }
        /// <summary>
        /// AppContainer.layout must already exist when the control is built, since the constructor
        /// subscribes to its ActivePageChanged event.
        /// </summary>
        public MenuController()
        {
            InitializeComponent();

            // On every page switch, the cached panes are refreshed. In the 5.0 style this also
            // triggers the close of the new page's navigation pane.
            AppContainer.layout.ActivePageChanged += (e,args) =>
            {
                AssignNavPane();
            };
            // The handler blocks the thread that set NavPane for one second before closing the
            // pane. The null-conditional call is needed because AssignNavPane may have set null.
            NavPageChanged += (sender, args) =>
            {
                if ((IsUI50Style) && (!LeavePanesOpen))
                {
                    System.Threading.Thread.Sleep(1000);
                    NavPane?.Close();
                }
            };
        }

        /// <summary>
        /// Each flag compares m_mode with one ConfigType value, so at most one of the three is true
        /// at a time.
        /// </summary>
        public bool IsOnline { get { return m_mode == ConfigType.Online; } }
        public bool IsOffline { get { return m_mode == ConfigType.Offline; } }
        public bool IsInactive { get { return m_mode == ConfigType.Inactive; } }

        /// <summary>
        /// Returns early if the mode is already Online, so the header and permission check run only
        /// on a real change. The Projects menu is enabled only when the current user holds the EDIT
        /// permission. All three mode properties are raised so that every binding on any of them
        /// re-reads.
        /// </summary>
        public void GotoOnlineMode()
        {
            if (IsOnline) { return; }
            connectItem.Header = "_Disconnect";
            m_mode = ConfigType.Online;
            bool hasPermission = AppContainer.CurAppliance.UserPermissions.CheckPermission(
                AppContainer.CurAppliance.Username, Permission.EDIT.Name);
            Projects.IsEnabled = hasPermission;
            OnPropertyChanged("IsOffline");
            OnPropertyChanged("IsInactive");
            OnPropertyChanged("IsOnline");
        }
        /// <summary>
        /// Must follow loading a project. FindResource throws if the "TXFolders" key is missing,
        /// and the cast yields null if the resource has another type. The NewMenu adapter items are
        /// rebuilt from the current licenses.
        /// </summary>
        public void ProjectLoaded() 
        {
            (this.FindResource("TXFolders") as TXLogFolders).Subscribe(AppContainer.Project);
            FillNewAdapterMenu(this.NewMenu);
        }
        /// <summary>
        /// Mirror of GotoOnlineMode for the Inactive mode. It returns early if already inactive, so
        /// the log folders are unsubscribed at most once per close. The Projects menu is always
        /// disabled here.
        /// </summary>
        public void GotoCloseMode()
        {
            if (IsInactive) { return; }
            (this.FindResource("TXFolders") as TXLogFolders).Unsubscribe();
            connectItem.Header = "_Connect...";
            m_mode = ConfigType.Inactive;
            Projects.IsEnabled = false;
            OnPropertyChanged("IsOffline");
            OnPropertyChanged("IsOnline");
            OnPropertyChanged("IsInactive");
        }

        /// <summary>
        /// One item toggles both ways. An active appliance is unloaded; otherwise the connection
        /// box is shown.
        /// </summary>
        private void connectItem_Click(object sender, RoutedEventArgs e)
        {
            if (AppContainer.CurAppliance.IsActive)
                AppContainer.configWindow.UnloadAppliance();
            else
                AppContainer.configWindow.ConnectBar.OpenConnectionBox();
        }
        /// <summary>
        /// A connected appliance goes offline. A loaded but unconnected one goes online, and one
        /// that is neither leaves the click with no effect.
        /// </summary>
        private void loadItem_Click(object sender, RoutedEventArgs e)
        {
            if (AppContainer.CurAppliance.IsConnected)
                AppContainer.CurAppliance.GoOffline();
            else if (AppContainer.CurAppliance.IsLoaded)
                AppContainer.CurAppliance.GoOnline();
        }

        /// <summary>
        /// Runs a ReferenceVisitor over the whole configuration and takes its ToString text as the
        /// file content. The text is built before the dialog opens, so it is computed even when the
        /// user cancels.
        /// </summary>
        private void CrossReferences_Click(object sender, RoutedEventArgs e)
        {
            ReferenceVisitor visitor = new ReferenceVisitor();
            AppContainer.Config.accept(visitor);
            String result = visitor.ToString();

            // The initial folder is built by plain concatenation. It names a Files subfolder only
            // when the base folder string ends with a backslash.
            string fileName = InterfaceControls.Util.ShowSaveFileDialog(new FileDlgProperties
            {
                CheckFileExists = false,
                InitialDirectory = InterfaceControls.Util.GetBaseUserFolder() + "Files\\",
                Filter = "Comma Seperated Value Files(*.csv)|*.CSV|All files (*.*)|*.*",
                DefaultExt = "*.csv",
                Title = "Save Cross References"
            });

            try
            {
                // A null or empty name means the dialog was cancelled, and nothing is written.
                if (!String.IsNullOrEmpty(fileName))
                {
                    // Overwrites an existing file. IOException and access-denied errors are caught
                    // and shown.
                    System.IO.StreamWriter writer = new System.IO.StreamWriter(fileName);
                    writer.Write(result);
                    writer.Close();
                }
            }
            catch (Exception ex) when (ex is System.IO.IOException || ex is UnauthorizedAccessException)
            {
                AppContainer.ShowMessageBox(ex.Message, "Validation Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void OpenCrossRefPane_Click(object sender, RoutedEventArgs e)
        {
            AppContainer.layout.OpenCrossReferencePane();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            // close the application's main window
            Application.Current.MainWindow.Close();
        }

        /// <summary>
        /// Opens the certificate manager pane. CertMgr_CanExecute controls whether the menu item is
        /// visible.
        /// </summary>
        private void CertMgr_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            AppContainer.layout.OpenCertManagerPane();
        }

        /// <summary>
        /// WPF calls this whenever it requeries commands, so the item's visibility follows the
        /// current license at each requery. The command itself is always executable. Marking the
        /// event handled stops the query from routing further.
        /// </summary>
        private void CertMgr_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (AppContainer.LicenseActivation.IsCertificatesLicensed())
                CertMgrMenuItem.Visibility = Visibility.Visible;
            else
                CertMgrMenuItem.Visibility = Visibility.Collapsed;

            e.CanExecute = true;
            e.Handled = true;
        }


        /// <summary>
        /// The true argument is passed through to the layout unchanged.
        /// </summary>
        private void EditProject_Click(object sender, RoutedEventArgs e)
        {
            AppContainer.layout.OpenProjectSettingsPane(true);
        }

        private void OnOpenAuditLog(object sender, RoutedEventArgs e)
        {
            // The audit and system logs pass a null path. The endpoint and trigger logs opened in
            // OpenLogCmd_Executed pass the object's path instead.
            AppContainer.layout.OpenLogPane(LogType.AUDIT, null, "Audit Log");
        }

        private void OnOpenSystemLog(object sender, RoutedEventArgs e)
        {
            AppContainer.layout.OpenLogPane(LogType.SYSTEM, null, "System Log");
        }

        /// <summary>
        /// Opens the triggers status pane. The endpoints and tags status handlers below do the same
        /// for their own panes.
        /// </summary>
        private void OnOpenTriggersStatus(object sender, RoutedEventArgs e)
        {
            AppContainer.layout.OpenTriggersStatusPane();
        }

        private void OnOpenEndpointsStatus(object sender, RoutedEventArgs e)
        {
            AppContainer.layout.OpenEndpointsStatusPane();
        }

        private void OnOpenTagsStatus(object sender, RoutedEventArgs e)
        {
            AppContainer.layout.OpenTagStatusPane();
        }

        /* VIEW MENU */

        private void ViewSubmenuOpened(object sender, RoutedEventArgs e)
        {
            // Forces WPF to re-run every CanExecute handler, so the certificate item's visibility
            // and the reset and close commands are current before the menu shows. AssignNavPane
            // runs before the check marks are set, so they reflect the active page. Its NavPane
            // assignment can also close the navigation pane in the 5.0 style.
            CommandManager.InvalidateRequerySuggested();
            AssignNavPane();
            viewNavigationPane.IsChecked = NavPane != null;
            viewAutomationPane.IsChecked = (automationPane != null);
            // OpenPanes is read twice, and each read sorts again. A null result disables the
            // Active Panes submenu, so its items are never bound to a stale list.
            if (OpenPanes == null)
                ActivePanesMenu.IsEnabled = false;
            else
            {
                ActivePanesMenu.ItemsSource = OpenPanes;
                ActivePanesMenu.IsEnabled = true;
            }
        }


        /// <summary>
        /// Looks up both panes on the active page by their content type. With no active page, both
        /// caches are cleared.
        /// </summary>
        private void AssignNavPane()
        {
            PanePage page = AppContainer.layout.ActivePage;
            if (page != null)
            {
                NavPane = page.FindPaneFromKeys(typeof(NavigationPaneContent));
                automationPane = page.FindPaneFromKeys(typeof(AutomationConfigContent));
            } else
            {
                NavPane = null;
                automationPane = null;
            }

        }

        /// <summary>
        /// A checked item closes the cached pane through PaneManager. Otherwise a new navigation
        /// pane is opened and stored, which raises NavPageChanged. In the 5.0 style with panes not
        /// kept open, this closes the new pane again after a one-second wait.
        /// </summary>
        private void viewNavigationPane_Click(object sender, RoutedEventArgs e)
        {
            if (viewNavigationPane.IsChecked)
                PaneManager.ClosePane(NavPane);
            else
                NavPane = AppContainer.layout.OpenNavigationPane();
        }

        /// <summary>
        /// Unlike the navigation pane, the opened automation pane is not cached here. The check
        /// mark is corrected the next time the View menu opens.
        /// </summary>
        private void viewAutomationPane_Click(object sender, RoutedEventArgs e)
        {
            if (viewAutomationPane.IsChecked)
                PaneManager.ClosePane(automationPane);
            else
                AppContainer.layout.OpenPLCAdapterPane();
        }

        private void viewTaskWizards_Click(object sender, RoutedEventArgs e)
        {
            AppContainer.layout.OpenTaskWizard();
        }

        /// <summary>
        /// The dialog is prefilled from the layout's current grid values. Changes are applied only
        /// when its ChangesAccepted event fires, so a cancelled dialog leaves the layout unchanged.
        /// </summary>
        private void setGridSize_Click(object sender, RoutedEventArgs e)
        {
            GridSettings settings = new GridSettings();
            settings.ChangesAccepted += Grid_ChangesAccepted;

            settings.GridSize = AppContainer.layout.GridSize;
            settings.SnapToGrid = AppContainer.layout.SnapToGrid;

            AppContainer.configWindow.OpenDialog("Adjust Grid Settings", settings);
        }

        /// <summary>
        /// The sender is the GridSettings instance created in setGridSize_Click, and both of its
        /// values are copied back to the layout.
        /// </summary>
        private void Grid_ChangesAccepted(object sender, EventArgs e)
        {
            GridSettings settings = sender as GridSettings;

            AppContainer.layout.GridSize = settings.GridSize;
            AppContainer.layout.SnapToGrid = settings.SnapToGrid;
        }
        /// <summary>
        /// Each command is a shared static instance, and command bindings match on this object. The
        /// handlers below give each one its Executed and CanExecute logic.
        /// </summary>
        public static RoutedCommand CloseAll = new RoutedCommand();
        public static RoutedCommand ClearRecords = new RoutedCommand();
        public static RoutedCommand ResetPanes = new RoutedCommand();
        /// <summary>
        /// The only command that carries display text, with ConfigWindow as its owner type.
        /// </summary>
        public static RoutedUICommand ResetPages = new RoutedUICommand("Reset all layout settings to default.", "ResetPages", typeof(ConfigWindow));
        public static RoutedCommand CertMgr = new RoutedCommand();

        

        /// <summary>
        /// Resets panes across the whole layout manager. ResetPanesCmd_Executed below resets only
        /// the positions on the active page.
        /// </summary>
        private void ResetPanes_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            AppContainer.layout.ResetPanes();
        }

        private void ResetPanesCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The null check lets the command run with no page open, in which case it does
            // nothing.
            if (AppContainer.layout.ActivePage != null)
                AppContainer.layout.ActivePage.ResetPositions();
        }
        /// <summary>
        /// When the layout is null, the event is left unhandled. CanExecute then keeps its default
        /// of false, and the query keeps routing. The CloseAll and ClearRecords checks follow the
        /// same rule.
        /// </summary>
        private void ResetPanes_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            PaneManager manager = AppContainer.layout;
            if (manager != null)
            {
                e.CanExecute = (manager.ActivePage != null);
                e.Handled = true;
            }
        }

        private void ResetPages_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            AppContainer.layout.ResetPages();
        }


        /// <summary>
        /// Closes panes through the layout's parameterless CloseAll. The style switches below call
        /// the overload that takes false.
        /// </summary>
        private void CloseAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            AppContainer.layout.CloseAll();
        }
        private void CloseAll_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            PaneManager manager = AppContainer.layout;
            if (manager != null)
            {
                e.CanExecute = (manager.ActivePage != null);
                e.Handled = true;
            }
        }

        private void ClearRecords_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            AppContainer.layout.ClearRecords();
        }
        private void ClearRecords_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            PaneManager manager = AppContainer.layout;
            if (manager != null)
            {
                e.CanExecute = (manager.ActivePage != null);
                e.Handled = true;
            }
        }

        
        /// <summary>
        /// Starts the support web page through the shell, which opens it in the default handler for
        /// the address.
        /// </summary>
        private void OnlineSupport_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://support.example/us/support.html");
        }

        private void OnHelpAbout(object sender, RoutedEventArgs e)
        {
            Version typeVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            AboutBox box = new AboutBox("Version " + typeVersion.ToString(), AppContainer.configWindow.JavaVisibility);
            box.ResizeMode = ResizeMode.NoResize;
            // The box is modal and cannot be resized. The handler returns only after it closes.
            box.ShowDialog();
        }

        /// <summary>
        /// Opens the ATM Manager Tool when the ATM Manager maintool icon is clicked.
        /// </summary>
        private void OnATMManager(object sender, MouseButtonEventArgs e)
        {
            // Bound to a mouse-button event rather than a Click, so it fires on the icon press.
            AppContainer.GotoManager();
        }

        /// <summary>
        /// Static so other menus can reuse it. It scans only the direct children of the given
        /// control and rebuilds each child named "NewAdapterMenuItem". Clearing first means
        /// repeated calls never stack duplicate entries. Every entry uses ApplicationCommands.New
        /// aimed at the config window, so the CommandParameter string alone tells the receiver
        /// which adapter to create.
        /// </summary>
        public static void FillNewAdapterMenu(ItemsControl itemsControl)
        {
            if (itemsControl != null)
            { 
                for (int i = 0; i < itemsControl.Items.Count; i++)
                {
                    MenuItem mi = itemsControl.Items[i] as MenuItem;
                    if (mi != null && "NewAdapterMenuItem" == mi.Name)
                    {
                        mi.Items.Clear();
                        // Records whether any of the ten license checks that follow added an item.
                        // This decides whether the next group needs a leading separator.
                        bool atLeastOneAdapter = false;

                        if (AppContainer.LicenseActivation.IsOracleLicensed(false))
                        {
                            atLeastOneAdapter = true;
                            MenuItem menuItem = new MenuItem();
                            menuItem.Header = "New Oracle Adapter...";
                            menuItem.Command = ApplicationCommands.New;
                            menuItem.CommandParameter = "OracleAdapter";
                            menuItem.CommandTarget = AppContainer.configWindow;
                            // A single space replaces the key gesture text that WPF would
                            // otherwise show from the New command's input gestures. This keeps
                            // each entry from advertising the same shortcut.
                            menuItem.InputGestureText = " ";
                            mi.Items.Add(menuItem);
                        }
                        if (AppContainer.LicenseActivation.IsMSSQLLicensed(false))
                        {
                            atLeastOneAdapter = true;
                            MenuItem menuItem = new MenuItem();
                            menuItem.Header = "New MSSQL Adapter...";
                            menuItem.Command = ApplicationCommands.New;
                            menuItem.CommandParameter = "MsSqlAdapter";
                            menuItem.CommandTarget = AppContainer.configWindow;
                            menuItem.InputGestureText = " ";
                            mi.Items.Add(menuItem);
                        }
                        if (AppContainer.LicenseActivation.IsMySQLLicensed(false))
                        {
                            atLeastOneAdapter = true;
                            MenuItem menuItem = new MenuItem();
                            menuItem.Header = "New MySQL Adapter...";
                            menuItem.Command = ApplicationCommands.New;
                            menuItem.CommandParameter = "MySqlAdapter";
                            menuItem.CommandTarget = AppContainer.configWindow;
                            menuItem.InputGestureText = " ";
                            mi.Items.Add(menuItem);
                        }
                        if (AppContainer.LicenseActivation.IsPostgreSqlLicensed(false))
                        {
                            atLeastOneAdapter = true;
                            MenuItem menuItem = new MenuItem();
                            menuItem.Header = "New PostgreSql Adapter...";
                            menuItem.Command = ApplicationCommands.New;
                            menuItem.CommandParameter = "PostgreSqlAdapter";
                            menuItem.CommandTarget = AppContainer.configWindow;
                            menuItem.InputGestureText = " ";
                            mi.Items.Add(menuItem);
                        }
                        if (AppContainer.LicenseActivation.IsiDB2Licensed(false))
                        {
                            atLeastOneAdapter = true;
                            MenuItem menuItem = new MenuItem();
                            menuItem.Header = "New DB2 for System i Adapter...";
                            menuItem.Command = ApplicationCommands.New;
                            menuItem.CommandParameter = "iDB2Adapter";
                            menuItem.CommandTarget = AppContainer.configWindow;
                            menuItem.InputGestureText = " ";
                            mi.Items.Add(menuItem);
                        }
                        if (AppContainer.LicenseActivation.IszDB2Licensed(false))
                        {
                            atLeastOneAdapter = true;
                            MenuItem menuItem = new MenuItem();
                            menuItem.Header = "New DB2 for System z Adapter...";
                            menuItem.Command = ApplicationCommands.New;
                            menuItem.CommandParameter = "zDB2Adapter";
                            menuItem.CommandTarget = AppContainer.configWindow;
                            menuItem.InputGestureText = " ";
                            mi.Items.Add(menuItem);
                        }
                        if (AppContainer.LicenseActivation.IsDB2Licensed(false))
                        {
                            atLeastOneAdapter = true;
                            MenuItem menuItem = new MenuItem();
                            menuItem.Header = "New DB2 Adapter...";
                            menuItem.Command = ApplicationCommands.New;
                            menuItem.CommandParameter = "DB2Adapter";
                            menuItem.CommandTarget = AppContainer.configWindow;
                            menuItem.InputGestureText = " ";
                            mi.Items.Add(menuItem);
                        }
                        if (AppContainer.LicenseActivation.IsCouchDBLicensed(false))
                        {
                            atLeastOneAdapter = true;
                            MenuItem menuItem = new MenuItem();
                            menuItem.Header = "New CouchDB Adapter...";
                            menuItem.Command = ApplicationCommands.New;
                            menuItem.CommandParameter = "CouchDBAdapter";
                            menuItem.CommandTarget = AppContainer.configWindow;
                            menuItem.InputGestureText = " ";
                            mi.Items.Add(menuItem);
                        }
                        if (AppContainer.LicenseActivation.IsMongoDBLicensed(false))
                        {
                            atLeastOneAdapter = true;
                            MenuItem menuItem = new MenuItem();
                            menuItem.Header = "New MongoDB Adapter...";
                            menuItem.Command = ApplicationCommands.New;
                            menuItem.CommandParameter = "MongoDBAdapter";
                            menuItem.CommandTarget = AppContainer.configWindow;
                            menuItem.InputGestureText = " ";
                            mi.Items.Add(menuItem);
                        }
                        if (AppContainer.LicenseActivation.IsAccessLicensed(false))
                        {
                            atLeastOneAdapter = true;
                            MenuItem menuItem = new MenuItem();
                            menuItem.Header = "New Access/Excel Adapter...";
                            menuItem.Command = ApplicationCommands.New;
                            menuItem.CommandParameter = "AccessAdapter";
                            menuItem.CommandTarget = AppContainer.configWindow;
                            menuItem.InputGestureText = " ";
                            mi.Items.Add(menuItem);
                        }

                        // The flag means "no separator needed any more". It starts true when the
                        // first group is empty, so the menu never opens with a separator. The
                        // first licensed item below then adds the one separator and sets the flag.
                        // Example: with one first-group adapter and the WMQ check licensed, the
                        // menu reads item, separator, WMQ. With no first-group adapter, WMQ comes
                        // first with no separator.
                        bool seperator = !atLeastOneAdapter;

                        if (AppContainer.LicenseActivation.IsJMSLicensed(false))
                        {
                            if (!seperator)
                            {
                                mi.Items.Add(new Separator());
                                seperator = true;
                            }
                            MenuItem menuItem = new MenuItem();
                            menuItem.Header = "New JMS Adapter...";
                            menuItem.Command = ApplicationCommands.New;
                            menuItem.CommandParameter = "JmsAdapter";
                            menuItem.CommandTarget = AppContainer.configWindow;
                            menuItem.InputGestureText = " ";
                            mi.Items.Add(menuItem);
                        }
                        // This check and the next two never add a separator themselves. They rely
                        // on the one the JMS check may already have added.
                        if (AppContainer.LicenseActivation.IsJMSOWLLicensed(false))
                        {
                            MenuItem menuItem = new MenuItem();
                            menuItem.Header = "New JMS OWL Adapter...";
                            menuItem.Command = ApplicationCommands.New;
                            menuItem.CommandParameter = "JmsOWLAdapter";
                            menuItem.CommandTarget = AppContainer.configWindow;
                            menuItem.InputGestureText = " ";
                            mi.Items.Add(menuItem);
                        }
                        if (AppContainer.LicenseActivation.IsJMSAMQLicensed(false))
                        {
                            MenuItem menuItem = new MenuItem();
                            menuItem.Header = "New JMS AMQ Adapter...";
                            menuItem.Command = ApplicationCommands.New;
                            menuItem.CommandParameter = "JmsAMQAdapter";
                            menuItem.CommandTarget = AppContainer.configWindow;
                            menuItem.InputGestureText = " ";
                            mi.Items.Add(menuItem);
                        }

                        if (AppContainer.LicenseActivation.IsJMSXMSLicensed(false))
                        {
                            MenuItem menuItem = new MenuItem();
                            menuItem.Header = "New JMS XMS Adapter...";
                            menuItem.Command = ApplicationCommands.New;
                            menuItem.CommandParameter = "JmsXMSAdapter";
                            menuItem.CommandTarget = AppContainer.configWindow;
                            menuItem.InputGestureText = " ";
                            mi.Items.Add(menuItem);
                        }


                        if (AppContainer.LicenseActivation.IsWMQLicensed(false))
                        {
                            if (!seperator)
                            {
                                mi.Items.Add(new Separator());
                                seperator = true;
                            }
                            MenuItem menuItem = new MenuItem();
                            menuItem.Header = "New WMQ Adapter...";
                            menuItem.Command = ApplicationCommands.New;
                            menuItem.CommandParameter = "WmqAdapter";
                            menuItem.CommandTarget = AppContainer.configWindow;
                            menuItem.InputGestureText = " ";
                            mi.Items.Add(menuItem);
                        }
                        if (AppContainer.LicenseActivation.IsMqttLicensed(false))
                        {
                            if (!seperator)
                            {
                                mi.Items.Add(new Separator());
                                seperator = true;
                            }
                            MenuItem menuItem = new MenuItem();
                            menuItem.Header = "New MQTT Adapter...";
                            menuItem.Command = ApplicationCommands.New;
                            menuItem.CommandParameter = "MqttAdapter";
                            menuItem.CommandTarget = AppContainer.configWindow;
                            menuItem.InputGestureText = " ";
                            mi.Items.Add(menuItem);
                        }
                        if (AppContainer.LicenseActivation.IsMSMQLicensed(false))
                        {
                            if (!seperator)
                            {
                                mi.Items.Add(new Separator());
                                seperator = true;
                            }
                            MenuItem menuItem = new MenuItem();
                            menuItem.Header = "New MSMQ Adapter...";
                            menuItem.Command = ApplicationCommands.New;
                            menuItem.CommandParameter = "MsMqAdapter";
                            menuItem.CommandTarget = AppContainer.configWindow;
                            menuItem.InputGestureText = " ";
                            mi.Items.Add(menuItem);
                        }
                        if (AppContainer.LicenseActivation.IsTCPLicensed(false))
                        {
                            if (!seperator)
                            {
                                mi.Items.Add(new Separator());
                                seperator = true;
                            }
                            MenuItem menuItem = new MenuItem();
                            menuItem.Header = "New TCP/IP Adapter...";
                            menuItem.Command = ApplicationCommands.New;
                            menuItem.CommandParameter = "TCPAdapter";
                            menuItem.CommandTarget = AppContainer.configWindow;
                            menuItem.InputGestureText = " ";
                            mi.Items.Add(menuItem);
                        }
                        if (AppContainer.LicenseActivation.IsWSLicensed(false))
                        {
                            if (!seperator)
                            {
                                mi.Items.Add(new Separator());
                                seperator = true;
                            }
                            MenuItem menuItem = new MenuItem();
                            menuItem.Header = "New Web Service Adapter...";
                            menuItem.Command = ApplicationCommands.New;
                            menuItem.CommandParameter = "WSAdapter";
                            menuItem.CommandTarget = AppContainer.configWindow;
                            menuItem.InputGestureText = " ";
                            mi.Items.Add(menuItem);
                        }
                        if (AppContainer.LicenseActivation.IsWSClientLicensed(false))
                        {
                            if (!seperator)
                            {
                                mi.Items.Add(new Separator());
                                seperator = true;
                            }
                            MenuItem menuItem = new MenuItem();
                            menuItem.Header = "New Web Service Client Adapter...";
                            menuItem.Command = ApplicationCommands.New;
                            menuItem.CommandParameter = "WSClientAdapter";
                            menuItem.CommandTarget = AppContainer.configWindow;
                            menuItem.InputGestureText = " ";
                            mi.Items.Add(menuItem);
                        }
                        if (AppContainer.LicenseActivation.IsRESTWSLicensed(false))
                        {
                            if (!seperator)
                            {
                                mi.Items.Add(new Separator());
                                seperator = true;
                            }
                            MenuItem menuItem = new MenuItem();
                            menuItem.Header = "New REST Web Service Adapter...";
                            menuItem.Command = ApplicationCommands.New;
                            menuItem.CommandParameter = "RESTWSAdapter";
                            menuItem.CommandTarget = AppContainer.configWindow;
                            menuItem.InputGestureText = " ";
                            mi.Items.Add(menuItem);
                        }
                        if (AppContainer.LicenseActivation.IsRESTWSClientLicensed(false))
                        {
                            if (!seperator)
                            {
                                mi.Items.Add(new Separator());
                                seperator = true;
                            }
                            MenuItem menuItem = new MenuItem();
                            menuItem.Header = "New REST Web Service Client Adapter...";
                            menuItem.Command = ApplicationCommands.New;
                            menuItem.CommandParameter = "RESTWSClientAdapter";
                            menuItem.CommandTarget = AppContainer.configWindow;
                            menuItem.InputGestureText = " ";
                            mi.Items.Add(menuItem);
                        }
                        if (AppContainer.LicenseActivation.IsRESTClientLicensed(false))
                        {
                            if (!seperator)
                            {
                                mi.Items.Add(new Separator());
                                seperator = true;
                            }
                            MenuItem menuItem = new MenuItem();
                            menuItem.Header = "New REST Client Adapter...";
                            menuItem.Command = ApplicationCommands.New;
                            menuItem.CommandParameter = "RESTClientAdapter";
                            menuItem.CommandTarget = AppContainer.configWindow;
                            menuItem.InputGestureText = " ";
                            mi.Items.Add(menuItem);
                        }
                        if (AppContainer.LicenseActivation.IsSmtpLicensed(false))
                        {
                            if (!seperator)
                            {
                                mi.Items.Add(new Separator());
                                seperator = true;
                            }
                            MenuItem menuItem = new MenuItem();
                            menuItem.Header = "New Email Adapter...";
                            menuItem.Command = ApplicationCommands.New;
                            menuItem.CommandParameter = "SmtpAdapter";
                            menuItem.CommandTarget = AppContainer.configWindow;
                            menuItem.InputGestureText = " ";
                            mi.Items.Add(menuItem);
                        }

                        // The notification item is added with no license check. It gets a leading
                        // separator only if the first group was non-empty and nothing in the
                        // second group added one already.
                        if (!seperator)
                        {
                            mi.Items.Add(new Separator());
                            seperator = true;
                        }
                        {
                            MenuItem menuItem = new MenuItem();
                            menuItem.Header = "New Email Notification Adapter...";
                            menuItem.Command = ApplicationCommands.New;
                            menuItem.CommandParameter = "SmtpNotificationAdapter";
                            menuItem.CommandTarget = AppContainer.configWindow;
                            menuItem.InputGestureText = " ";
                            mi.Items.Add(menuItem);
                        }

                        // Added with no separator check, so it joins the group above the
                        // notification item.
                        if (AppContainer.LicenseActivation.IsFtpLicensed(false))
                        {
                            MenuItem menuItem = new MenuItem();
                            menuItem.Header = "New Ftp Adapter...";
                            menuItem.Command = ApplicationCommands.New;
                            menuItem.CommandParameter = "FtpAdapter";
                            menuItem.CommandTarget = AppContainer.configWindow;
                            menuItem.InputGestureText = " ";
                            mi.Items.Add(menuItem);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds each direct child named "NewMessagePathMenuItem". Example: with no licenses,
        /// only the unidirectional item appears. With all three licenses, the menu reads the three
        /// DB items, separator, procedure item, separator, unidirectional, bidirectional, get data.
        /// </summary>
        public static void FillNewMessagePathMenu(ItemsControl itemsControl)
        {
            if (itemsControl != null)
            { 
                for (int i = 0; i < itemsControl.Items.Count; i++)
                {
                    MenuItem mi = itemsControl.Items[i] as MenuItem;
                    if (mi != null && "NewMessagePathMenuItem" == mi.Name)
                    {
                        mi.Items.Clear();
                        if (AppContainer.LicenseActivation.SQLDBAdapterLicensed)
                        {
                            MenuItem menuItem = new MenuItem();
                            menuItem.Header = "New DB Insert Message Path...";
                            menuItem.Command = ApplicationCommands.New;
                            menuItem.CommandParameter = "MessagePath:SQLInsert";
                            menuItem.CommandTarget = AppContainer.configWindow;
                            menuItem.InputGestureText = " ";
                            mi.Items.Add(menuItem);
                            // The same local is reused for the three DB entries, and each Add
                            // keeps the earlier instance in the menu.
                            menuItem = new MenuItem();
                            menuItem.Header = "New DB Update Message Path...";
                            menuItem.Command = ApplicationCommands.New;
                            menuItem.CommandParameter = "MessagePath:SQLUpdate";
                            menuItem.CommandTarget = AppContainer.configWindow;
                            menuItem.InputGestureText = " ";
                            mi.Items.Add(menuItem);
                            menuItem = new MenuItem();
                            menuItem.Header = "New DB Select Message Path...";
                            menuItem.Command = ApplicationCommands.New;
                            menuItem.CommandParameter = "MessagePath:SQLSelect";
                            menuItem.CommandTarget = AppContainer.configWindow;
                            menuItem.InputGestureText = " ";
                            mi.Items.Add(menuItem);
                            // Each licensed group ends with its own separator, so the
                            // always-present unidirectional entry is set apart below them.
                            mi.Items.Add(new Separator());
                        }
                        if (AppContainer.LicenseActivation.FunctionCallAdapterLicensed)
                        {
                            MenuItem menuItem = new MenuItem();
                            menuItem.Header = "New Procedure/Function Message Path...";
                            menuItem.Command = ApplicationCommands.New;
                            menuItem.CommandParameter = "MessagePath:FunctionCall";
                            menuItem.CommandTarget = AppContainer.configWindow;
                            menuItem.InputGestureText = " ";
                            mi.Items.Add(menuItem);
                            mi.Items.Add(new Separator());
                        }
                        {
                            MenuItem menuItem = new MenuItem();
                            menuItem.Header = "New Unidirectional Message Path...";
                            menuItem.Command = ApplicationCommands.New;
                            menuItem.CommandParameter = "MessagePath:UniDirectional";
                            menuItem.CommandTarget = AppContainer.configWindow;
                            menuItem.InputGestureText = " ";
                            mi.Items.Add(menuItem);
                        }
                        if (AppContainer.LicenseActivation.BiDirectionalAdapterLicensed)
                        {
                            MenuItem menuItem = new MenuItem();
                            menuItem.Header = "New Bidirectional Message Path...";
                            menuItem.Command = ApplicationCommands.New;
                            menuItem.CommandParameter = "MessagePath:BiDirectional";
                            menuItem.CommandTarget = AppContainer.configWindow;
                            menuItem.InputGestureText = " ";
                            mi.Items.Add(menuItem);
                        }
                        // Both the bidirectional and the get-data entries depend on the same
                        // license flag, so they appear or disappear together.
                        if (AppContainer.LicenseActivation.BiDirectionalAdapterLicensed)
                        {
                            MenuItem menuItem = new MenuItem();
                            menuItem.Header = "New Get Data Message Path...";
                            menuItem.Command = ApplicationCommands.New;
                            menuItem.CommandParameter = "MessagePath:GetData";
                            menuItem.CommandTarget = AppContainer.configWindow;
                            menuItem.InputGestureText = " ";
                            mi.Items.Add(menuItem);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds each direct child named "NewMapMenuItem". The unidirectional map entry always
        /// appears, and the procedure/function map is added only under the function-call license.
        /// </summary>
        public static void FillNewMapMenu(ItemsControl itemsControl)
        {
            if (itemsControl != null)
            {
                for (int i = 0; i < itemsControl.Items.Count; i++)
                {
                    MenuItem mi = itemsControl.Items[i] as MenuItem;
                    if (mi != null && "NewMapMenuItem" == mi.Name)
                    {
                        mi.Items.Clear();
                        {
                            MenuItem menuItem = new MenuItem();
                            menuItem.Header = "New Unidirectional Map...";
                            menuItem.Command = ApplicationCommands.New;
                            menuItem.CommandParameter = "Map";
                            menuItem.CommandTarget = AppContainer.configWindow;
                            menuItem.InputGestureText = " ";
                            mi.Items.Add(menuItem);
                        }
                        if (AppContainer.LicenseActivation.FunctionCallAdapterLicensed)
                        {
                            MenuItem menuItem = new MenuItem();
                            menuItem.Header = "New Procedure/Function Map...";
                            menuItem.Command = ApplicationCommands.New;
                            menuItem.CommandParameter = "CompoundMap";
                            menuItem.CommandTarget = AppContainer.configWindow;
                            menuItem.InputGestureText = " ";
                            mi.Items.Add(menuItem);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The click may come from the MenuItem or from an element inside its template, so the
        /// visual tree is walked up to the item. The item's DataContext decides the log. An
        /// endpoint is checked first, then a trigger. Any other context opens nothing.
        /// </summary>
        private void OpenLogCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            MenuItem mi = e.OriginalSource as MenuItem;
            if (mi == null)
                mi = VisualUtility.FindVisualParent<MenuItem>(e.OriginalSource as DependencyObject);
            if (mi == null)
                return;
            Endpoint endpoint = mi.DataContext as Endpoint;
            if (endpoint != null)
            {
                // The title is the object's path with " Log" appended. For example, a path "A/B"
                // gives the title "A/B Log".
                AppContainer.layout.OpenLogPane(LogType.TX_ENDPOINT, (endpoint as Endpoint).Path, endpoint.Path + " Log");
            }
            else
            {
                EditModel.Trigger trigger = mi.DataContext as EditModel.Trigger;
                if (trigger != null)
                {
                    AppContainer.layout.OpenLogPane(LogType.TX_TRIGGER, trigger.Path, trigger.Path + " Log");
                }
            }
        }

        /// <summary>
        /// Items of the Active Panes submenu are generated from the OpenPanes array, so each item's
        /// DataContext is the pane to activate. An ActivePage is assumed at this point, as the
        /// submenu is enabled only when OpenPanes succeeded.
        /// </summary>
        private void OpenPaneCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            MenuItem mi = e.OriginalSource as MenuItem;
            if (mi == null)
                mi = VisualUtility.FindVisualParent<MenuItem>(e.OriginalSource as DependencyObject);
            if (mi == null)
                return;
            ViewPane pane = mi.DataContext as ViewPane;
            if (pane != null)
            {
                AppContainer.layout.ActivePage.ActivatePane(pane);
            }
        }

        /// <summary>
        /// The setter changes the flag without raising PropertyChanged. SetStyle and the style
        /// click handlers raise it themselves.
        /// </summary>
        public bool IsUI50Style
        {
            get
            {
                return ui50Style;
            }
            set
            {
                ui50Style = value;
            }
        }

        /// <summary>
        /// Defaults to the 5.0 style with panes not kept open. In that state the navigation pane is
        /// auto-closed whenever NavPane is assigned.
        /// </summary>
        private bool ui50Style = true;
        private bool leavePanesOpen = false;
        public bool LeavePanesOpen
        {
            get
            {
                return leavePanesOpen;
            }
            set
            {
                leavePanesOpen = value;
                OnPropertyChanged("LeavePanesOpen");
            }
        }

        /// <summary>
        /// Changes the style flag and notifies bindings. Unlike the click handlers, it neither
        /// closes panes nor switches the window.
        /// </summary>
        public void SetStyle(bool ui50Style)
        {
            this.ui50Style = ui50Style;
            OnPropertyChanged("IsUI50Style");
        }


        /// <summary>
        /// Set from the "don't display" choice of the classic-style dialog. Once true, later
        /// switches to the classic style skip that dialog.
        /// </summary>
        public bool DontDisplayClassicMessage = false;
        /// <summary>
        /// When panes are not kept open, the user must confirm closing all panes; answering No
        /// cancels the switch. Panes are closed before the flag changes and before the window
        /// switches.
        /// </summary>
        private void tMgr50Style_Click(object sender, RoutedEventArgs e)
        {
            bool ok = true;
            if (!leavePanesOpen)
            {
                MessageBoxResult result = AppContainer.ShowMessageBox("Do you want to close all panes and switch to tManager 5.0 + style?", "Warning", MessageBoxButton.YesNo);
                if (result == MessageBoxResult.Yes)
                    AppContainer.layout.CloseAll(false);
                else
                    ok = false;
            }
            if (ok)
            {
                this.ui50Style = true;
                OnPropertyChanged("IsUI50Style");
                AppContainer.configWindow.GotoUI50Style();
            }
        }

        private void tMgrClassicStyle_Click(object sender, RoutedEventArgs e)
        {
            bool ok = true;
            // The dialog's "don't display" choice is stored even when the user cancels. A false
            // result ends the switch before any pane is closed.
            if (!DontDisplayClassicMessage)
            {
                EnterClassicStyle entered = new EnterClassicStyle();
                bool? dlgResult = AppContainer.ShowDialog(entered, "Entering classic tManager UI style");
                DontDisplayClassicMessage = entered.DontDisplay;
                if (!dlgResult.Value)
                    return;
            }
            if (!leavePanesOpen)
            {
                MessageBoxResult result = AppContainer.ShowMessageBox("Do you want to close all panes and switch to tManager Classic style?", "Warning", MessageBoxButton.YesNo);
                if (result == MessageBoxResult.Yes)
                    AppContainer.layout.CloseAll(false);
                else
                    ok = false;
            }
            if (ok)
            {
                // The flag is cleared before the navigation pane opens. Any NavPane assignment
                // caused by it then sees the classic style, and the NavPageChanged handler leaves
                // the pane open.
                this.ui50Style = false;
                OnPropertyChanged("IsUI50Style");
                AppContainer.configWindow.GotoUIClassicStyle();
                AppContainer.layout.OpenNavigationPane();
            }
        }

        /// <summary>
        /// Turning the option off in the 5.0 style closes the navigation pane at once, matching
        /// what later NavPane assignments will do. Turning it on closes nothing.
        /// </summary>
        private void LeavePanesOpen_Click(object sender, RoutedEventArgs e)
        {
            if (LeavePanesOpen && IsUI50Style)
            {
                NavPane?.Close();
            }
            LeavePanesOpen = !LeavePanesOpen;
        }
    }
}
