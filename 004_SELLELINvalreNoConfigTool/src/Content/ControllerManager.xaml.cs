using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.HWModel;
using SELLELIN.valreNo.ConfigTool.ViewModels;
using SELLELIN.HelpInterface;
using SELLELIN.Controls.ViewPaneLibrary;

using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using SELLELIN.valreNo.InterfaceControls;

namespace SELLELIN.valreNo.ConfigTool.Content
{
    /// <summary>
    /// Interaction logic for ControllerManager
    /// </summary>
    public partial class ControllerManager : UserControl, IPaneContent, IKeyContent
    {
        private ViewPane m_host = null;
        private ObsConfigObjCollection<ControllerViewModel> controllerList = new ObsConfigObjCollection<ControllerViewModel>();

        /// <summary>
        /// Registers for device notifications before the UI is built. The matching unregister
        /// happens only when the host pane closes.
        /// </summary>
        public ControllerManager()
        {
            AppContainer.RegisterForDeviceNotifications(NotifyDeviceChanges);

            InitializeComponent();
        }

        public BusyControl GetBusyControl()
        {
            return busy;
        }

        public ObsConfigObjCollection<ControllerViewModel> ControllerList
        {
            get { return controllerList; }
            set { controllerList = value; }
        }

        #region IPaneContent members

        public ViewPane Host
        {
            get { return m_host; }
            // The Closed handler is attached each time Host is set, so assigning a host more than
            // once leaves several subscriptions.
            set
            {
                m_host = value;
                m_host.Closed += new RoutedEventHandler(pane_Closed);
            }
        }

        private void pane_Closed(object sender, RoutedEventArgs e)
        {
            // A new delegate over the same method compares equal, so this removes the handler that
            // was added when Host was set.
            m_host.Closed -= new RoutedEventHandler(pane_Closed);

            // unregister for device refresh notifications
            AppContainer.UnRegisterForDeviceNotifications(NotifyDeviceChanges);
        }

        #endregion

        #region IKeyContent Member

        public string[] GetKeyContent()
        {
            return new string[] { "ControllerManager" };
        }


        /// <summary>
        /// creates a string that can be used to retrieve this content
        /// first item is always component type and remaining strings
        /// are generally used to specify a path
        /// </summary>
        /// <param name="path">path name of item to display</param>
        /// <returns>string array used to retrieve this object</returns>
        public static string[] CreateKeyContent(string path)
        {
            string[] sResult = { path };
            return sResult;
        }
        #endregion

        /// <summary>
        /// fills the controller list and sets the data context
        /// </summary>
        /// <param name="sender">not used</param>
        /// <param name="e">not used</param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateDeviceList();
            DataContext = this;
            defineControllersButton.Focus();
        }

        /// <summary>
        /// notification that the available devices have changed
        /// </summary>
        private void NotifyDeviceChanges()
        {
            UpdateDeviceList();
        }

        /// <summary>
        /// Update the controller list from the current device information
        /// </summary>
        public void UpdateDeviceList()
        {
            ControllerList.Clear();
            foreach(DrvInst port in AppContainer.Config.AutomationConfig.HWPorts)
            {
                if(port is EthernetPort)
                {
                    foreach(DrvInst drv in (port as EthernetPort).DrvInsts)
                    {
                        GetDriverDevices(drv.DevInsts);
                    }
                }
                else
                {
                    GetDriverDevices(port.DevInsts);
                }
            }
        }

        /// <summary>
        /// Collects CPU devices and descends into bridges. A device that is both CPU and bridge is
        /// listed and also searched.
        /// </summary>
        private void GetDriverDevices(ObsConfigObjCollection<DevInst> devs)
        {
            foreach(DevInst dev in devs)
            {
                if(dev.IsCPU)
                {
                    ControllerList.Add(new ControllerViewModel(dev, this));
                }
                if(dev.IsBridge)
                {
                    GetDriverDevices(dev.DevInsts);
                }
            }
        }

        private void DefineControllers_Click(object sender, RoutedEventArgs e)
        {
            AppContainer.layout.OpenPLCAdapterPane();
        }

        private void controller_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking empty space leaves SelectedItem null, so no pane opens.
            if(controllerListBox.SelectedItem is ControllerViewModel)
            {
                ControllerViewModel vm = controllerListBox.SelectedItem as ControllerViewModel;
                AppContainer.layout.OpenDeviceEditPane(vm.Name, vm.Dev, true);
            }
        }

        /// <summary>
        /// called when the context help button is pressed
        /// with this form active, override is necessary to bring
        /// up the correct form
        /// </summary>
        /// <param name="sender">ignored</param>
        /// <param name="e">ignored</param>
        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Help.ShowContextHelp(AppContainer.configWindow, ContextIDs.Controllers);
        }
    }
}
