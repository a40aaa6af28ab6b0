/*
 * Shows the triggers of the project's adapters in a list and lets the user create, import and edit
 * them, or create an adapter when none fits. The filter value chosen at construction splits
 * adapters into two groups. Under Auto only PLC or automation adapters appear, and under IT only
 * the other, licensed types do, both in the list and in the menus. Whether a row is marked
 * selected depends on whether its short path is a key in the edit helper's CurrentTriggerDict, and
 * every add or remove pushes that whole dictionary to the parent transaction. The constructor
 * subscribes to AppContainer trigger notifications, which rebuild the list, and pane_Closed undoes
 * that subscription once the Host pane closes. Most menu and pane methods dereference Host or
 * m_host, so the pane framework must assign Host before they run.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Visitors;
using SELLELIN.valreNo.ConfigTool.ViewModels;
using SELLELIN.valreNo.ConfigTool.MenuBar;
using SELLELIN.Tools;
using SELLELIN.valreNo.InterfaceControls;
using SELLELIN.Controls.ViewPaneLibrary;
using Trigger = SELLELIN.valreNo.EditModel.Trigger;

namespace SELLELIN.valreNo.ConfigTool.Content
{
    /// <summary>
    /// Interaction logic for TriggerManager.xaml
    /// </summary>
    public partial class TriggerManager : UserControl, IPaneContent
    {
        #region Private Members

        /// <summary>
        /// Backing store for TriggerList: UpdateTriggerList clears and refills it, and
        /// ImportTrigger appends to it.
        /// </summary>
        ObsConfigObjCollection<TriggerViewModel> triggerList = new ObsConfigObjCollection<TriggerViewModel>();

        /// <summary>
        /// Decides which adapters take part: Auto keeps only PLC adapters, and any other value (IT
        /// in the menus) keeps only non-PLC adapters.
        /// </summary>
        private TransactionManager.TFilter m_filterType;

        /// <summary>
        /// Owns CurrentTriggerDict, keyed by trigger short path, which is the source of truth for
        /// which rows are selected; it also closes link editing when the pane closes.
        /// </summary>
        private TriggerEditHelper m_triggerEditHelper;

        /// <summary>
        /// Fallback anchor passed to EditMessagePathLink when EditTriggerLink finds no displayed
        /// row whose text matches the requested trigger.
        /// </summary>
        private FrameworkElement m_target;

        /// <summary>
        /// Single callback run from pane_Closed; RegisterNotifyClosed overwrites it, so only the
        /// last registration is called.
        /// </summary>
        private Action m_notifyClosed;

        #endregion Private Members


        #region Public Members

        /// <summary>
        /// Receives the complete current trigger dictionary from SetSelectedTrigger and
        /// ClearSelectedTrigger after each change, not only the trigger that changed.
        /// </summary>
        public ITransaction m_parent;
        #endregion Public Members

        #region Constructor & Destructor

        /// <summary>
        /// The notification subscription is made before InitializeComponent and before the fields
        /// are set, and the only matching unsubscribe is in pane_Closed.
        /// </summary>
        public TriggerManager(ITransaction parent, TransactionManager.TFilter filterType, TriggerEditHelper triggerEditHelper, FrameworkElement target)
        {
            // NOTE: This should be called the first always here (I did that because it does not create unncessary dependency and easy to find
            // during construction and destruction.
            AppContainer.RegisterForTriggerNotifications(NotifyTriggerChanges);

            m_parent = parent;
            m_filterType = filterType;
            m_triggerEditHelper = triggerEditHelper;
            this.m_target = target;

            // Builds the XAML controls only; the trigger list is filled later, in
            // UserControl_Loaded.
            this.InitializeComponent();
        }

        /// <summary>
        /// Swaps the helper without rebuilding the list, so Selected flags keep reflecting the
        /// previous helper's dictionary until UpdateTriggerList runs again.
        /// </summary>
        public void SetTriggerHelper(TriggerEditHelper helper)
        {
            m_triggerEditHelper = helper;
        }

        /// <summary>
        /// Returns the busy indicator declared in the XAML, for callers that need to show progress
        /// over this pane.
        /// </summary>
        public BusyControl GetBusyControl() {
            return busy;
        }

        #endregion Constructor & Destructor

        #region Properties

        /// <summary>
        /// Gets the trigger list.
        /// </summary>
        /// <value>The trigger list.</value>
        public ObsConfigObjCollection<TriggerViewModel> TriggerList
        {
            get { return triggerList; }
            // Assigning a new collection does not repopulate it; UpdateTriggerList and
            // ImportTrigger then work on whichever collection is current.
            set { triggerList = value; }
        }

        /// <summary>
        /// Sets the callback that pane_Closed invokes after its own cleanup; pass null to have
        /// none.
        /// </summary>
        public void RegisterNotifyClosed(Action notifyClosed)
        {
            m_notifyClosed = notifyClosed;
        }
        #endregion Properties

        #region IPaneContent Members

        /// <summary>
        /// The pane that hosts this control; BringToFront, etriggerAdapterSelectComplete and
        /// pane_Closed all dereference it.
        /// </summary>
        private ViewPane m_host;

        public ViewPane Host
        {
            get { return m_host; }
            // Each assignment subscribes pane_Closed to the new pane's Closed event; pane_Closed
            // later removes that handler from whatever m_host holds at that time.
            set 
            { 
                m_host = value;
                m_host.Closed += pane_Closed;
            }
        }

        /// <summary>
        /// Cleanup runs in this order: detach from Closed, end any trigger link edit, stop list
        /// rebuilds from trigger notifications, then tell the owner. Unregistering here balances
        /// the registration in the constructor.
        /// </summary>
        private void pane_Closed(object sender, RoutedEventArgs e)
        {
            m_host.Closed -= pane_Closed;
            m_triggerEditHelper.CloseTriggerLinkEdit();

            AppContainer.UnRegisterForTriggerNotifications(NotifyTriggerChanges);
            if (m_notifyClosed != null)
            {
                m_notifyClosed();
            }
        }

        /// <summary>
        /// Needs Host to be assigned first; activates the pane and then moves keyboard focus to it.
        /// </summary>
        public void BringToFront()
        {
            m_host.Active = true;
            m_host.Focus();
        }
        
        /// <summary>
        /// Adds only when the key is missing, so selecting "A" twice calls AddTrigger and
        /// m_parent.SetTrigger once, not twice.
        /// </summary>
        public void SetSelectedTrigger(string strTrigger)
        {
            if (!m_triggerEditHelper.CurrentTriggerDict.ContainsKey(strTrigger))
            {
                m_triggerEditHelper.AddTrigger(strTrigger);
                m_parent.SetTrigger(m_triggerEditHelper.CurrentTriggerDict);
            }
        }
        
        /// <summary>
        /// Mirror of SetSelectedTrigger: removes and notifies the parent only when the key is
        /// present, so clearing an unselected trigger does nothing.
        /// </summary>
        public void ClearSelectedTrigger(string strTrigger)
        {
            if (m_triggerEditHelper.CurrentTriggerDict.ContainsKey(strTrigger))
            {
                m_triggerEditHelper.RemoveTrigger(strTrigger);
                m_parent.SetTrigger(m_triggerEditHelper.CurrentTriggerDict);
            }
        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// The list is filled before DataContext is set, so bindings see a populated TriggerList as
        /// soon as they attach. WPF can raise Loaded more than once, and each time the list is
        /// rebuilt from scratch.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.UpdateTriggerList();
            
            DataContext = this;
            this.newTriggerButton.Focus();
        }

        /// <summary>
        /// Registered with AppContainer in the constructor; each trigger change anywhere in the
        /// project rebuilds the whole list.
        /// </summary>
        void NotifyTriggerChanges()
        {
            this.UpdateTriggerList();
        }

        /// <summary>
        /// Rebuilds from nothing: each adapter is exported only to read its Type attribute, which
        /// picks the branch. For example, with filter Auto, a PLCAdapter holding triggers X and Y,
        /// and X in CurrentTriggerDict, the list ends with two rows and only X marked Selected.
        /// Under IT that same adapter adds no rows.
        /// </summary>
        public void UpdateTriggerList()
        {
            TriggerList.Clear();
            foreach (Adapter adapter in AppContainer.Project.Adapters)
            {
                // A fresh XmlDocument per adapter serves only as the owner document for Export;
                // nothing is kept from it after the Type attribute is read.
                XmlDocument xmlDoc = new XmlDocument();

                string type = adapter.Export(xmlDoc).GetAttribute("Type");
                if (m_filterType == TransactionManager.TFilter.Auto)
                {
                    if (type.Equals("PLCAdapter"))
                    {
                        foreach (Trigger trigger in adapter.Triggers)
                        {
                            TriggerViewModel triggerView = new TriggerViewModel(trigger, this);
                            // Selection is matched on ShortPath, the same key SetSelectedTrigger
                            // and ClearSelectedTrigger use for the dictionary.
                            if (m_triggerEditHelper.CurrentTriggerDict.ContainsKey(trigger.ShortPath))
                            {
                                triggerView.Selected = true;
                            }
                            TriggerList.Add(triggerView);
                        }
                    }
                }
                else 
                {
                    if (!type.Equals("PLCAdapter"))
                    {
                        foreach (Trigger trigger in adapter.Triggers)
                        {
                            TriggerViewModel triggerView = new TriggerViewModel(trigger, this);

                            if (m_triggerEditHelper.CurrentTriggerDict.ContainsKey(trigger.ShortPath))
                            {
                                triggerView.Selected = true;
                            }
                            TriggerList.Add(triggerView);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Before offering anything, counts the triggers in the whole configuration with a visitor.
        /// The &gt;= test blocks creation once the count equals the limit: with MaxTriggers 50 and
        /// 50 triggers present, only the error box appears.
        /// </summary>
        private void NewTrigger_Click(object sender, RoutedEventArgs e)
        {
            ConfigObjectCountVisitor objectCount = new ConfigObjectCountVisitor();

            AppContainer.Config.accept(objectCount);

            if (objectCount.TriggerCount >= SystemLimits.Instance.MaxTriggers)
            {
                AppContainer.ShowMessageBox("Maximum number of triggers has been reached for this appliance.\nYou cannot create a new trigger.", "Error");
                return;
            }
            // Built fresh on every click; holds one item per existing adapter that may get a new
            // trigger under the current filter and licences.
            ContextMenu newTriggerMenu = new ContextMenu();

            foreach (Adapter adapter in AppContainer.Project.Adapters)
            {
                XmlDocument xmlDoc = new XmlDocument();

                string type = adapter.Export(xmlDoc).GetAttribute("Type");
                MenuItem typeSelected = null;

                // PLCAdapter is offered only under Auto, and every other listed type only under IT
                // and, except SmtpAdapter, only when its licence check passes. Types not named
                // here get no item.
                switch (type)
                {
                    case "PLCAdapter":
                        if (m_filterType == TransactionManager.TFilter.Auto)
                        {
                            typeSelected = new MenuItem();
                            typeSelected.Header = "Automation:  " + adapter.Path;
                        }
                        break;
                    case "JmsAdapter":
                        if (m_filterType == TransactionManager.TFilter.IT && AppContainer.LicenseActivation.IsJMSLicensed(false))
                        {
                            typeSelected = new MenuItem();
                            typeSelected.Header = "JMS:  " + adapter.Path;
                        }
                        break;
                    case "JmsOWLAdapter":
                        if (m_filterType == TransactionManager.TFilter.IT && AppContainer.LicenseActivation.IsJMSOWLLicensed(false))
                        {
                            typeSelected = new MenuItem();
                            typeSelected.Header = "JMS OWL:  " + adapter.Path;
                        }
                        break;
                    case "JmsAMQAdapter":
                        if (m_filterType == TransactionManager.TFilter.IT && AppContainer.LicenseActivation.IsJMSAMQLicensed(false))
                        {
                            typeSelected = new MenuItem();
                            typeSelected.Header = "JMS AMQ:  " + adapter.Path;
                        }
                        break;
                    case "JmsXMSAdapter":
                        if (m_filterType == TransactionManager.TFilter.IT && AppContainer.LicenseActivation.IsJMSXMSLicensed(false))
                        {
                            typeSelected = new MenuItem();
                            typeSelected.Header = "JMS XMS:  " + adapter.Path;
                        }
                        break;
                    case "WmqAdapter":
                        if (m_filterType == TransactionManager.TFilter.IT && AppContainer.LicenseActivation.IsWMQLicensed(false))
                        {
                            typeSelected = new MenuItem();
                            typeSelected.Header = "WMQ:  " + adapter.Path;
                        }
                        break;
                   case "MqttAdapter":
                        if (m_filterType == TransactionManager.TFilter.IT && AppContainer.LicenseActivation.IsMqttLicensed(false))
                        {
                            typeSelected = new MenuItem();
                            typeSelected.Header = "MQTT:  " + adapter.Path;
                        }
                        break;
                   case "MsMqAdapter":
                        if (m_filterType == TransactionManager.TFilter.IT && AppContainer.LicenseActivation.IsMSMQLicensed(false))
                        {
                            typeSelected = new MenuItem();
                            typeSelected.Header = "MSMQ:  " + adapter.Path;
                        }
                        break;
                    case "TCPAdapter":
                        if (m_filterType == TransactionManager.TFilter.IT && AppContainer.LicenseActivation.IsTCPLicensed(false))
                        {
                            typeSelected = new MenuItem();
                            typeSelected.Header = "TCP/IP:  " + adapter.Path;
                        }
                        break;
                    case "WSAdapter":
                        if (m_filterType == TransactionManager.TFilter.IT && AppContainer.LicenseActivation.IsWSLicensed(false))
                        {
                            typeSelected = new MenuItem();
                            typeSelected.Header = "WS:  " + adapter.Path;
                        }
                        break;
                    case "RESTWSAdapter":
                        if (m_filterType == TransactionManager.TFilter.IT && AppContainer.LicenseActivation.IsRESTWSLicensed(false))
                        {
                            typeSelected = new MenuItem();
                            typeSelected.Header = "REST WS:  " + adapter.Path;
                        }
                        break;
                    // Email adapters are offered under IT without any licence check in this menu.
                    case "SmtpAdapter":
                        if (m_filterType == TransactionManager.TFilter.IT)
                        {
                            typeSelected = new MenuItem();
                            typeSelected.Header = "Email:  " + adapter.Path;
                        }
                        break;
                    case "FtpAdapter":
                        if (m_filterType == TransactionManager.TFilter.IT && AppContainer.LicenseActivation.IsFtpLicensed(false))
                        {
                            typeSelected = new MenuItem();
                            typeSelected.Header = "FTP:  " + adapter.Path;
                        }
                        break;
                }
                // The adapter travels in Tag so TriggerTypeSelectComplete can read it back when
                // the item is clicked.
                if (typeSelected != null)
                {
                    typeSelected.Tag = adapter;
                    typeSelected.Click += this.TriggerTypeSelectComplete;
                    newTriggerMenu.Items.Add(typeSelected);
                }
            }

            // An empty menu is not shown; the user is sent to the adapter-creation menu instead.
            // That menu lists non-PLC adapter types even when the filter is Auto.
            if (newTriggerMenu.Items.Count > 0)
            {
                newTriggerMenu.PlacementTarget = this.newTriggerButton;
                newTriggerMenu.Placement = PlacementMode.Bottom;
                newTriggerMenu.IsOpen = true;
            }
            else
            {
                // execute new adapter item drop down menu
                this.CreateNewEtriggerAdapter();
            }
        }
        /// <summary>
        /// Detaches itself from the clicked item, reads the adapter back from Tag and exports it
        /// again to get its type. PLC adapters open the PLC new-trigger pane, and all others open
        /// the general new-trigger pane.
        /// </summary>
        private void TriggerTypeSelectComplete(object sender, RoutedEventArgs e)
        {
            (sender as MenuItem).Click -= this.TriggerTypeSelectComplete;
            Adapter chosenAdapter = (sender as MenuItem).Tag as Adapter;
            XmlDocument xmlDoc = new XmlDocument();

            string type = chosenAdapter.Export(xmlDoc).GetAttribute("Type");
            if (type.Equals("PLCAdapter"))
            {
                AppContainer.layout.OpenPLCTriggerNewPane(chosenAdapter);
            }
            else
            {
                AppContainer.layout.OpenTriggerNewPane(chosenAdapter, true);
            }
        }

        /// <summary>
        /// Stops with a message when the adapter limit is reached; otherwise it shows a menu of
        /// adapter types to create. Each item's string Tag must match a case in
        /// etriggerAdapterSelectComplete, or a click on it does nothing.
        /// </summary>
        private void CreateNewEtriggerAdapter()
        {
            if (AppContainer.MaxAdapterLimitReached(null, "create"))
            {
                AppContainer.ShowMessageBox("Maximum adapter limit has been reached.");
                return;
            }

            ContextMenu newEtriggerAdapterMenu = new ContextMenu();
            MenuItem newEtriggerAdapterMenuItem = null;

            BrushConverter bc = new BrushConverter();
            // Turns the hex colour string into a brush for the title row at the top of the menu.
            SolidColorBrush MenuHeaderBackground = (SolidColorBrush) bc.ConvertFromString("#BAE2EE");

            newEtriggerAdapterMenuItem = new MenuItem();
            newEtriggerAdapterMenuItem.Header = "Choose an incoming adapter...";
            newEtriggerAdapterMenuItem.Background = MenuHeaderBackground;
            newEtriggerAdapterMenuItem.Foreground = SystemColors.WindowTextBrush;
            newEtriggerAdapterMenuItem.FontSize = 16.0;
            // Disabled so the title row cannot be clicked and serves only as a heading above the
            // separator.
            newEtriggerAdapterMenuItem.IsEnabled = false;

            newEtriggerAdapterMenu.Items.Add(newEtriggerAdapterMenuItem);
            newEtriggerAdapterMenu.Items.Add(new Separator());

            if (AppContainer.LicenseActivation.IsJMSLicensed(false))
            {
                newEtriggerAdapterMenuItem = new MenuItem();
                newEtriggerAdapterMenuItem.Header = "New JMS Adapter";
                newEtriggerAdapterMenuItem.Tag = "JMS";
                newEtriggerAdapterMenuItem.Click += this.etriggerAdapterSelectComplete;
                newEtriggerAdapterMenu.Items.Add(newEtriggerAdapterMenuItem);
            }
            if (AppContainer.LicenseActivation.IsJMSOWLLicensed(false))
            {
                newEtriggerAdapterMenuItem = new MenuItem();
                newEtriggerAdapterMenuItem.Header = "New JMS OWL Adapter";
                newEtriggerAdapterMenuItem.Tag = "JMSOWL";
                newEtriggerAdapterMenuItem.Click += this.etriggerAdapterSelectComplete;
                newEtriggerAdapterMenu.Items.Add(newEtriggerAdapterMenuItem);
            }
            if (AppContainer.LicenseActivation.IsJMSAMQLicensed(false))
            {
                newEtriggerAdapterMenuItem = new MenuItem();
                newEtriggerAdapterMenuItem.Header = "New JMS AMQ Adapter";
                newEtriggerAdapterMenuItem.Tag = "JMSAMQ";
                newEtriggerAdapterMenuItem.Click += this.etriggerAdapterSelectComplete;
                newEtriggerAdapterMenu.Items.Add(newEtriggerAdapterMenuItem);
            }
            if (AppContainer.LicenseActivation.IsJMSXMSLicensed(false))
            {
                newEtriggerAdapterMenuItem = new MenuItem();
                newEtriggerAdapterMenuItem.Header = "New JMS XMS Adapter";
                newEtriggerAdapterMenuItem.Tag = "JMSXMS";
                newEtriggerAdapterMenuItem.Click += this.etriggerAdapterSelectComplete;
                newEtriggerAdapterMenu.Items.Add(newEtriggerAdapterMenuItem);
            }
            if (AppContainer.LicenseActivation.IsWMQLicensed(false))
            {
                newEtriggerAdapterMenuItem = new MenuItem();
                newEtriggerAdapterMenuItem.Header = "New WMQ Adapter";
                newEtriggerAdapterMenuItem.Tag = "WMQ";
                newEtriggerAdapterMenuItem.Click += this.etriggerAdapterSelectComplete;
                newEtriggerAdapterMenu.Items.Add(newEtriggerAdapterMenuItem);
            }
            if (AppContainer.LicenseActivation.IsMqttLicensed(false))
            {
                newEtriggerAdapterMenuItem = new MenuItem();
                newEtriggerAdapterMenuItem.Header = "New MQTT Adapter";
                newEtriggerAdapterMenuItem.Tag = "MQTT";
                newEtriggerAdapterMenuItem.Click += this.etriggerAdapterSelectComplete;
                newEtriggerAdapterMenu.Items.Add(newEtriggerAdapterMenuItem);
            }
            if (AppContainer.LicenseActivation.IsMSMQLicensed(false))
            {
                newEtriggerAdapterMenuItem = new MenuItem();
                newEtriggerAdapterMenuItem.Header = "New MSMQ Adapter";
                newEtriggerAdapterMenuItem.Tag = "MSMQ";
                newEtriggerAdapterMenuItem.Click += this.etriggerAdapterSelectComplete;
                newEtriggerAdapterMenu.Items.Add(newEtriggerAdapterMenuItem);
            }
            if (AppContainer.LicenseActivation.IsTCPLicensed(false))
            {
                newEtriggerAdapterMenuItem = new MenuItem();
                newEtriggerAdapterMenuItem.Header = "New TCP/IP Adapter";
                newEtriggerAdapterMenuItem.Tag = "TCP";
                newEtriggerAdapterMenuItem.Click += this.etriggerAdapterSelectComplete;
                newEtriggerAdapterMenu.Items.Add(newEtriggerAdapterMenuItem);
            }
            if (AppContainer.LicenseActivation.IsWSLicensed(false))
            {
                newEtriggerAdapterMenuItem = new MenuItem();
                newEtriggerAdapterMenuItem.Header = "New Web Service Adapter";
                newEtriggerAdapterMenuItem.Tag = "WebService";
                newEtriggerAdapterMenuItem.Click += this.etriggerAdapterSelectComplete;
                newEtriggerAdapterMenu.Items.Add(newEtriggerAdapterMenuItem);
            }
            if (AppContainer.LicenseActivation.IsWSClientLicensed(false))
            {
                newEtriggerAdapterMenuItem = new MenuItem();
                newEtriggerAdapterMenuItem.Header = "New Web Service Client Adapter";
                newEtriggerAdapterMenuItem.Tag = "WebServiceClient";
                newEtriggerAdapterMenuItem.Click += this.etriggerAdapterSelectComplete;
                newEtriggerAdapterMenu.Items.Add(newEtriggerAdapterMenuItem);
            }
            if (AppContainer.LicenseActivation.IsRESTWSLicensed(false))
            {
                newEtriggerAdapterMenuItem = new MenuItem();
                newEtriggerAdapterMenuItem.Header = "New REST Web Service Adapter";
                newEtriggerAdapterMenuItem.Tag = "RESTWebService";
                newEtriggerAdapterMenuItem.Click += this.etriggerAdapterSelectComplete;
                newEtriggerAdapterMenu.Items.Add(newEtriggerAdapterMenuItem);
            }
            if (AppContainer.LicenseActivation.IsRESTWSClientLicensed(false))
            {
                newEtriggerAdapterMenuItem = new MenuItem();
                newEtriggerAdapterMenuItem.Header = "New REST Web Service Client Adapter";
                newEtriggerAdapterMenuItem.Tag = "RESTWebServiceClient";
                newEtriggerAdapterMenuItem.Click += this.etriggerAdapterSelectComplete;
                newEtriggerAdapterMenu.Items.Add(newEtriggerAdapterMenuItem);
            }
            if (AppContainer.LicenseActivation.IsRESTClientLicensed(false))
            {
                newEtriggerAdapterMenuItem = new MenuItem();
                newEtriggerAdapterMenuItem.Header = "New REST Client Adapter";
                newEtriggerAdapterMenuItem.Tag = "RESTClient";
                newEtriggerAdapterMenuItem.Click += this.etriggerAdapterSelectComplete;
                newEtriggerAdapterMenu.Items.Add(newEtriggerAdapterMenuItem);
            }
            // The Email item is added regardless of licence; the SMTP licence decides only the
            // argument passed when it is clicked.
            newEtriggerAdapterMenuItem = new MenuItem();
            newEtriggerAdapterMenuItem.Header = "New Email Adapter";
            newEtriggerAdapterMenuItem.Tag = "Email";
            newEtriggerAdapterMenuItem.Click += this.etriggerAdapterSelectComplete;
            newEtriggerAdapterMenu.Items.Add(newEtriggerAdapterMenuItem);
            if (AppContainer.LicenseActivation.IsFtpLicensed(false))
            {
                newEtriggerAdapterMenuItem = new MenuItem();
                newEtriggerAdapterMenuItem.Header = "New Ftp Adapter";
                newEtriggerAdapterMenuItem.Tag = "FTP";
                newEtriggerAdapterMenuItem.Click += this.etriggerAdapterSelectComplete;
                newEtriggerAdapterMenu.Items.Add(newEtriggerAdapterMenuItem);
            }

            // Anchored below newTriggerButton even when the call comes from
            // ImportTriggerButton_Click.
            newEtriggerAdapterMenu.PlacementTarget = this.newTriggerButton;
            newEtriggerAdapterMenu.Placement = PlacementMode.Bottom;
            newEtriggerAdapterMenu.IsOpen = true;
            
        }

        /// <summary>
        /// Maps the clicked item's Tag to the matching new-adapter pane and closes this pane. An
        /// unknown tag returns early, leaving this pane open and nothing opened.
        /// </summary>
        private void etriggerAdapterSelectComplete(object sender, RoutedEventArgs e)
        {
            (sender as MenuItem).Click -= this.etriggerAdapterSelectComplete;

            switch (((sender as MenuItem).Tag as string))
            {
                case "JMS":
                    AppContainer.layout.OpenNewJMSAdapterPane();
                    break;
                case "JMSOWL":
                    AppContainer.layout.OpenNewJMSOWLAdapterPane();
                    break;
                case "JMSAMQ":
                    AppContainer.layout.OpenNewJMSAMQAdapterPane();
                    break;
                case "JMSXMS":
                    AppContainer.layout.OpenNewJMSXMSAdapterPane();
                    break;
                case "WMQ":
                    AppContainer.layout.OpenNewWMQAdapterPane();
                    break;
                case "MQTT":
                    AppContainer.layout.OpenNewMqttAdapterPane();
                    break;
                case "MSMQ":
                    AppContainer.layout.OpenNewMSMQAdapterPane();
                    break;
                case "TCP":
                    AppContainer.layout.OpenNewTCPAdapterPane();
                    break;
                case "WebService":
                    AppContainer.layout.OpenNewWSAdapterPane();
                    break;
                case "WebServiceClient":
                    AppContainer.layout.OpenNewWSClientAdapterPane();
                    break;
                case "RESTWebService":
                    AppContainer.layout.OpenNewRESTWSAdapterPane();
                    break;
                case "RESTWebServiceClient":
                    AppContainer.layout.OpenNewRESTWSClientAdapterPane();
                    break;
                case "RESTClient":
                    AppContainer.layout.OpenNewRESTClientAdapterPane();
                    break;

                // Passes false to OpenNewSmtpAdapterPane when SMTP is licensed and true when it is
                // not; the meaning of the flag lies in that method.
                case "Email":
                    if (AppContainer.LicenseActivation.IsSmtpLicensed(false))
                    {
                        AppContainer.layout.OpenNewSmtpAdapterPane(false);
                    }
                    else 
                    {
                        AppContainer.layout.OpenNewSmtpAdapterPane(true);
                    }
                    break;
                case "FTP":
                    AppContainer.layout.OpenNewFtpAdapterPane();
                    break;
                default:
                    return;
            }
            // Reached only after one of the named cases has opened an adapter pane.
            Host.Close();
        }

        /// <summary>
        /// Opens an editor for the selected row. PLC triggers are opened by path through the PLC
        /// edit pane, and other triggers are passed as objects to the general edit pane.
        /// </summary>
        private void trigger_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this.triggerListBox.SelectedItem is TriggerViewModel)
            {
                TriggerViewModel triggerView = this.triggerListBox.SelectedItem as TriggerViewModel;

                XmlDocument xmlDoc = new XmlDocument();

                // The adapter type is read the same way as elsewhere: export into a throwaway
                // document and read the Type attribute.
                string type = triggerView.m_Trigger.Adapter.Export(xmlDoc).GetAttribute("Type");
                if (type.Equals("PLCAdapter"))
                {
                    AppContainer.layout.OpenPLCTriggerEditPane(triggerView.m_Trigger.Path, true);
                }
                else
                {
                    AppContainer.layout.OpenTriggerEditPane(triggerView.m_Trigger, true, true);
                }
            }
        }

        private void SelectTriggerControl_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void SelectTriggerControl_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        #endregion Event Handlers

        #region Methods


        /// <summary>
        /// Looks for the displayed row whose path text equals strTrigger and uses that TextBlock as
        /// the anchor for the link editor; when none matches, m_target is used.
        /// </summary>
        public void EditTriggerLink(string strTrigger)
        {
            FrameworkElement target = this.m_target;
            // Items without a generated ListBoxItem container are skipped. ContainerFromItem returns null
            // for items that have not been realised, such as rows scrolled out of a virtualised
            // list.
            foreach (object item in this.triggerListBox.ItemsSource)
            {
                ListBoxItem container = this.triggerListBox.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
                if (container == null)
                {
                    continue;
                }
                // The row's ContentPresenter is needed because FindName on a DataTemplate only
                // resolves within an applied template instance.
                ContentPresenter triggerContent = VisualUtility.FindVisualChild<ContentPresenter>(container);
                if (triggerContent == null)
                {
                    continue;
                }

                // triggerPathControl is the named element inside the item template whose text is
                // compared below.
                TextBlock triggerPathTextBlock = (TextBlock)triggerContent.ContentTemplate.FindName("triggerPathControl", triggerContent);

                // Compares the displayed text, bound to Name (the short path). strTrigger must
                // therefore be a short path, and the first match wins.
                if (triggerPathTextBlock.Text == strTrigger)
                {
                    target = triggerPathTextBlock;
                    break;
                }
            }

            // Called whether or not a row matched; only the anchor element differs.
            m_triggerEditHelper.EditMessagePathLink(strTrigger, target, this);
        }
       #endregion Methods

        #region Context Menu Handlers

        /// <summary>
        /// Opens the context help topic for trigger selection, owned by the main configuration
        /// window.
        /// </summary>
        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SELLELIN.HelpInterface.Help.ShowContextHelp((Window)AppContainer.configWindow, SELLELIN.HelpInterface.ContextIDs.Select_Trigger);
        }

        #endregion Context Menu Handlers

        /// <summary>
        /// Builds the import menu. Under Auto, adapters qualify through Adapter.IsAutomationAdapter
        /// rather than the Type string. Under IT the same licence-gated switch as NewTrigger_Click
        /// applies, again with Email unconditioned. A "Create new adapter..." entry is then
        /// appended, enabled only under IT.
        /// </summary>
        private void ImportTriggerButton_Click(object sender, RoutedEventArgs e)
        {
            ContextMenu importTriggerMenu = new ContextMenu();

            foreach (Adapter adapter in AppContainer.Project.Adapters)
            {
                XmlDocument xmlDoc = new XmlDocument();

                string type = adapter.Export(xmlDoc).GetAttribute("Type");

                MenuItem typeSelected = null;

                // Under Auto, qualifying adapters are added without any licence check.
                if (m_filterType == TransactionManager.TFilter.Auto && Adapter.IsAutomationAdapter(adapter))
                {
                    typeSelected = new MenuItem()
                    {
                        Header = "Automation:  " + adapter.Path
                    };
                }
                else if (m_filterType == TransactionManager.TFilter.IT)
                {
                    switch (type)
                    {
                        case "JmsAdapter":
                            if (AppContainer.LicenseActivation.IsJMSLicensed(false))
                            {
                                typeSelected = new MenuItem();
                                typeSelected.Header = "JMS:  " + adapter.Path;
                            }
                            break;
                        case "JmsOWLAdapter":
                            if (AppContainer.LicenseActivation.IsJMSOWLLicensed(false))
                            {
                                typeSelected = new MenuItem();
                                typeSelected.Header = "JMS OWL:  " + adapter.Path;
                            }
                            break;
                        case "JmsAMQAdapter":
                            if (AppContainer.LicenseActivation.IsJMSAMQLicensed(false))
                            {
                                typeSelected = new MenuItem();
                                typeSelected.Header = "JMS AMQ:  " + adapter.Path;
                            }
                            break;
                        case "JmsXMSAdapter":
                            if (AppContainer.LicenseActivation.IsJMSXMSLicensed(false))
                            {
                                typeSelected = new MenuItem();
                                typeSelected.Header = "JMS XMS:  " + adapter.Path;
                            }
                            break;
                        case "WmqAdapter":
                            if (AppContainer.LicenseActivation.IsWMQLicensed(false))
                            {
                                typeSelected = new MenuItem();
                                typeSelected.Header = "WMQ:  " + adapter.Path;
                            }
                            break;
                        case "MqttAdapter":
                            if (AppContainer.LicenseActivation.IsMqttLicensed(false))
                            {
                                typeSelected = new MenuItem();
                                typeSelected.Header = "MQTT:  " + adapter.Path;
                            }
                            break;
                        case "MsMqAdapter":
                            if (AppContainer.LicenseActivation.IsMSMQLicensed(false))
                            {
                                typeSelected = new MenuItem();
                                typeSelected.Header = "MSMQ:  " + adapter.Path;
                            }
                            break;
                        case "TCPAdapter":
                            if (AppContainer.LicenseActivation.IsTCPLicensed(false))
                            {
                                typeSelected = new MenuItem();
                                typeSelected.Header = "TCP/IP:  " + adapter.Path;
                            }
                            break;
                        case "WSAdapter":
                            if (AppContainer.LicenseActivation.IsWSLicensed(false))
                            {
                                typeSelected = new MenuItem();
                                typeSelected.Header = "WS:  " + adapter.Path;
                            }
                            break;
                        case "RESTWSAdapter":
                            if (AppContainer.LicenseActivation.IsRESTWSLicensed(false))
                            {
                                typeSelected = new MenuItem();
                                typeSelected.Header = "REST WS:  " + adapter.Path;
                            }
                            break;
                        case "SmtpAdapter":
                            typeSelected = new MenuItem();
                            typeSelected.Header = "Email:  " + adapter.Path;
                            break;
                        case "FtpAdapter":
                            if (AppContainer.LicenseActivation.IsFtpLicensed(false))
                            {
                                typeSelected = new MenuItem();
                                typeSelected.Header = "FTP:  " + adapter.Path;
                            }
                            break;
                    }
                }

                if (typeSelected != null)
                {
                    typeSelected.Tag = adapter;
                    typeSelected.Click += this.ImportTriggerMenuItem_Click;
                    importTriggerMenu.Items.Add(typeSelected);
                }
            }

            // The entry is added under both filters and only disabled under Auto, so the import
            // menu always contains at least this item.
            MenuItem createAdapter = new MenuItem() { Header = "Create new adapter...", Tag = null, IsEnabled = m_filterType == TransactionManager.TFilter.IT };
            createAdapter.Name = "NewAdapterMenuItem";

            importTriggerMenu.Items.Add(createAdapter);

            // MenuController fills the new-adapter choices into the menu; the loop below trims
            // createAdapter's submenu to adapters that can act as input triggers.
            MenuController.FillNewAdapterMenu(importTriggerMenu);

            // Despite its name, this list collects both separators and non-qualifying menu items.
            // Removal waits until the loop has finished because changing createAdapter.Items while
            // enumerating it is not allowed.
            var separatorsToRemove = new List<object>();

            foreach (var childItem in createAdapter.Items)
            {
                var menuItem = childItem as MenuItem;
                if (menuItem == null)
                {
                    // Every separator is dropped, so the trimmed submenu shows its remaining
                    // adapter entries with no separators between them.
                    if (childItem is Separator)
                        separatorsToRemove.Add(childItem);
                }
                else
                {
                    if (!Adapter.IsInputTriggerAdapter(menuItem.CommandParameter as string)) // Make sure to only allow input trigger capable adapters to be created
                        separatorsToRemove.Add(menuItem);
                }
            }
            foreach (var sep in separatorsToRemove)
            {
                createAdapter.Items.Remove(sep);
            }

            separatorsToRemove.Clear();

            // Opens the import menu below importTriggerButton.
            if (importTriggerMenu.Items.Count > 0)
            {
                importTriggerMenu.PlacementTarget = this.importTriggerButton;
                importTriggerMenu.Placement = PlacementMode.Bottom;
                importTriggerMenu.IsOpen = true;
            }
            else
            {
                CreateNewEtriggerAdapter(); // no adapters exist, redirect to etrigger adapter creation
            }
        }

        private void CreateAdapterItem_Click(object sender, RoutedEventArgs e)
        {
            ContextMenu newAdapterMenu = new ContextMenu();
        }

        /// <summary>
        /// Ignores senders that are not MenuItems. A MenuItem whose Tag is not an Adapter raises an
        /// exception, since Tag is set to an adapter for every item wired to this handler.
        /// </summary>
        private void ImportTriggerMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as MenuItem) == null)
            {
                return;
            }

            Adapter chosenAdapter = (sender as MenuItem).Tag as Adapter;

            if (chosenAdapter == null)
            {
                throw new NullReferenceException($"ImportTriggerMenuItem_Click:  An adapter wasn't selected correctly.");
            }

            this.ImportTrigger(chosenAdapter);

            return;
        }

        /// <summary>
        /// NavigationPaneContent.ImportTrigger does the import and returns null with a message on
        /// failure. On success the new trigger is appended as an unselected row without rebuilding
        /// the list or changing CurrentTriggerDict.
        /// </summary>
        private void ImportTrigger(Adapter chosenAdapter)
        {
            string errorMsg;
            Trigger newTrigger = NavigationPaneContent.ImportTrigger(chosenAdapter, out errorMsg);
            if (newTrigger == null)
            {
                this.TriggerInvalid(errorMsg);
                return;
            }
            this.TriggerList.Add(new TriggerViewModel(newTrigger, this));
        }

        /// <summary>
        /// Null or empty messages are ignored, so a failed import that returns no message shows
        /// nothing to the user.
        /// </summary>
        private void TriggerInvalid(string error)
        {
            if (string.IsNullOrEmpty(error))
                return;
            AppContainer.ShowMessageBox(error, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
        }
    }
}
