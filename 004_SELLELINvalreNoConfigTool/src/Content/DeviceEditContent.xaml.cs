using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.Tools;

using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.DeviceClasses;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Visitors;

using SELLELIN.valreNo.ConfigTool.Layout;
using SELLELIN.valreNo.ConfigTool.UICommands;
using Trigger = SELLELIN.valreNo.EditModel.Trigger;

/// <summary>
/// Interaction logic for DeviceEditContent.xaml
/// </summary>
namespace SELLELIN.valreNo.ConfigTool.Content
{
    public partial class DeviceEditContent : ConfigToolContent, IEditableContent
    {
        string m_name;
        string m_path;
        DevInst m_device;
        DevInst m_editDevice;
        List<SELLELIN.valreNo.EditModel.EditCommands.Lock> m_locks;
        ViewPane m_host;
        EditDialog editDlg;
        bool m_readonly;

        public DeviceEditContent()
        {
            this.DisplayScope = SELLELIN.valreNo.ConfigTool.Layout.ProjectType.BF_OFFLINE | SELLELIN.valreNo.ConfigTool.Layout.ProjectType.BF_ONLINE;
            InitializeComponent();
        }

        /// <summary>
        /// Sets up controls for entering new device information.
        /// </summary>
        /// <param name="device">The device.</param>
        public void InitializeNewContent(DevInst device)
        {
            m_device = device;
            m_name = "";
            m_path = "";

            if(device.IsBridge)
            {
                m_path = device.DevicePath;
            }
            else if (!string.IsNullOrEmpty(device.ExName))
            {
                // An external name is kept if it is free. Otherwise a numeric suffix is added
                // until the name is unique.
                if(!AppContainer.Config.CheckForDevNameUsed(device.ExName))
                    m_device.ConfiguredName = device.ExName;
                else
                    m_device.ConfiguredName = StringUtility.GetUniqueNameAddNumeric(device.ExName, AppContainer.Config.CheckForDevNameUsed);
            }
            else
                m_device.ConfiguredName = StringUtility.GetUniqueNameAddNumeric(device.GetDefaultNamePrefix(), AppContainer.Config.CheckForDevNameUsed);

            //By default this is used and fixed at 5 seconds
            m_device.RspToMs = "5000";
            SetTimeoutVisibility();

            // New IP devices start with a blank address so the user must enter one.
            if (m_device.IsIPNetwork)
                m_device.NetworkAddress = "";

            if (m_device.UsesIPPort)
                PortInfo.Visibility = Visibility.Visible;

            InitializeNetworkControls();
            SetupEthernetPortControl();

            SetStatusTagVisibility(m_device);
        }

        /// <summary>
        /// Sets up controls for editing device information.
        /// </summary>
        /// <param name="name">The path or unique name of the device.</param>
        public void InitializeContent(string name)
        {
            // A leading backslash marks a device path; any other string is looked up as a unique
            // device name. The name must be non-empty because its first character is read.
            if (name[0] == '\\')
            {
                m_path = name;
                m_device = AppContainer.Config.ResolvePath(name) as DevInst;
                m_name = m_device.Name;
            }
            else
            {
                m_name = name;
                m_device = AppContainer.Config.ResolvePath(name) as DevInst;
            }

            SetTimeoutVisibility();

            if (m_device.UsesIPPort)
                PortInfo.Visibility = Visibility.Visible;

            InitializeNetworkControls();
            SetupEthernetPortControl();
            EthernetPortSelection.Text = m_device.EthernetPort;

            this.DataContext = m_device;
            SetStatusTagVisibility(m_device);
        }
        void ConfigureSerialNumberDisplay(DevInst dev)
        {
            // The serial number applies only to CLX devices that are CPUs. The row and both notes
            // are hidden for everything else.
            if (!(dev is CLXBPDevInst csDev) || !m_device.IsCPU)
            {
                SerialNumberInfo.Visibility = Visibility.Collapsed;
                SupervisoryWarning.Visibility = Visibility.Collapsed;
                SupervisoryDescription.Visibility = Visibility.Collapsed;
                return;
            }

            SerialNumberInfo.Visibility = Visibility.Visible;

            // An empty serial number shows the warning. A known serial number shows the
            // description instead.
            if (string.IsNullOrEmpty(csDev.SerialNo))
            {
                SerialNumber.Content = "Undefined";
                SupervisoryWarning.Visibility = Visibility.Visible;
                SupervisoryDescription.Visibility = Visibility.Collapsed;
            }
            else
            {
                SerialNumber.Content = csDev.SerialNo;
                SupervisoryWarning.Visibility = Visibility.Collapsed;
                SupervisoryDescription.Visibility = Visibility.Visible;
            }
        }
        void SetStatusTagVisibility(DevInst device)
        {
            // Bridges, Modbus devices, and independent or redundant CLX modules have no status tag
            // field.
            if (device.IsBridge || device is ModbusDevInst || (device is CLXBPDevInst clx && (clx.ModuleFamily == CLXBPDevInst.EModuleFamily.LogixCPU ||
                                                                                              clx.ModuleFamily == CLXBPDevInst.EModuleFamily.CompactLogixCPU)))
                StatusTagInfo.Visibility = Visibility.Collapsed;
        }
        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The subscription is checked first, so loading the control again does not register
            // the drop handler twice.
            if (!AppContainer.dragDropManager.IsTypeDropSubscribed(statusTag, typeof(SchemaDragObj)))
            {
                AppContainer.dragDropManager.SubscribeDrop(statusTag, typeof(SchemaDragObj), OnTagDrop);
            }
        }
        void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            AppContainer.dragDropManager.UnsubscribeDrop(statusTag);
        }
        public void OnTagDrop(DragDropUtility.DropArgs args)
        {
            // Only drops onto the subscribed text box from an automation schema with at least one
            // entry are taken. Only the first entry is used.
            if (((DragDropUtility.DragArgs)args).SubscribedElement is TextBox tbox &&
                args.Data is SchemaDragObj dragAutomationObj &&
                dragAutomationObj.ParentSchema is UIAutomationSchema &&
                dragAutomationObj.Entries.Any())
            {
                var statusTag = dragAutomationObj.Entries[0].Name;
                // An invalid tag leaves the text box unchanged.
                if (!ProjectEditorUtil.ValidateStatusTag(statusTag, out string message))
                {
                    // Informs the user, if the string contains invalid characters
                    AppContainer.ShowMessageBox(message, "Invalid Status Tag");
                    return;
                }
                tbox.Text = statusTag;
                tbox.Focus();
            }
        }
        private void OpenTagList(object sender, RoutedEventArgs e)
        {
            AppContainer.layout.OpenAutomationSchema(OpenTagListButton);
        }

        /// <summary>
        /// Hides the timeout controls if the device does not use a timeout.
        /// </summary>
        void SetTimeoutVisibility()
        {
            // This can run before a device is assigned, so a null device leaves the field visible.
            if ((m_device) != null && !m_device.UsesTimeout)
                TimeoutInfo.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Sets up the layout of a control that allows the user to specify which of two EIP ethernet ports to use.
        /// </summary>
        void SetupEthernetPortControl()
        {
            if (m_device.IsRootEIPModule())
            {
                //Set visibility and initial selection
                EthernetPortInfo.Visibility = System.Windows.Visibility.Visible;
                // The items are numbered from 1 up to nPorts, so index 0 is port 1. When editing,
                // InitializeContent then sets the device's stored port by its text.
                for (int i = 0; i < SELLELIN.valreNo.EditModel.HWModel.EthernetPort.nPorts; i++)
                {
                    ComboBoxItem cbi = new ComboBoxItem();
                    cbi.Content = i + 1;
                    EthernetPortSelection.Items.Add(cbi);
                }

                EthernetPortSelection.SelectedIndex = 0;
            }
            else EthernetPortInfo.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Sets up the layout of the network address controls if the device uses the node address.
        /// </summary>
        public void InitializeNetworkControls()
        {
            // IP networks use the free-text IP address field. Other networks use a numeric node
            // address whose label comes from the device.
            if (m_device.IsIPNetwork)
            {
                AddressInfo.Visibility = Visibility.Collapsed;
                IPAddressInfo.Visibility = Visibility.Visible;
                IPAddress.Text = m_device.NetworkAddress;
                ChannelInfo.Visibility = Visibility.Collapsed;
            }
            else
            {
                IPAddressInfo.Visibility = Visibility.Collapsed;
                AddressInfo.Visibility = Visibility.Visible;
                Address.Text = m_device.NetworkAddress;
                AddressLabel.Content = m_device.NetworkAddressText + ":";
                // Channels apply only to networks whose parent requires them. ApplyChanges clears
                // the channel otherwise.
                if (m_device.parent.NetworkRequiresChannel)
                {
                    ChannelInfo.Visibility = Visibility.Visible;
                    // A missing channel, or "a" in any case, selects channel A. Any other value
                    // selects B.
                    if ((string.IsNullOrEmpty(m_device.Channel)) || (m_device.Channel.ToUpper(CultureInfo.InvariantCulture) == "A"))
                    {
                        ChannelAItem.IsChecked = true;
                        ChannelBItem.IsChecked = false;
                    }
                    else
                    {
                        ChannelAItem.IsChecked = false;
                        ChannelBItem.IsChecked = true;
                    }
                }
                else
                {
                    ChannelInfo.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Gets or sets the pane hosting the content control.
        ///
        /// If content needs to be able to change it's host, IPaneContent should be implemented.
        /// </summary>
        /// <value>The host.</value>
        public ViewPane Host
        {
            get { return m_host; }
            set
            {
                m_host = value;
                // The edit dialog is taken from the host so the serial number update can show its
                // busy overlay. A host with other content leaves it null.
                if (m_host != null)
                    editDlg = m_host.Content as EditDialog;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the content is read only or editable.
        ///
        /// Controlled by edit dialog.
        /// </summary>
        /// <value><c>true</c> if read only; otherwise, <c>false</c>.</value>
        public bool ReadOnly
        {
            get { return m_readonly; }
            set
            {
                m_readonly = value;
                name.IsEnabled = !m_readonly;
                EthernetPortSelection.IsEnabled = !m_readonly;
                IPAddress.IsEnabled = !m_readonly;
                port.IsEnabled = !m_readonly;
                Address.IsEnabled = !m_readonly;
                timeout.IsEnabled = !m_readonly;
                statusTag.IsEnabled = !m_readonly;
                UpdateSerialNumberButton.IsEnabled = !m_readonly;

                if (!m_readonly)
                {
                    // Editing works on a clone, and the bindings are pointed at it. The resolved
                    // device stays unchanged until the edit command is applied, so CancelChanges
                    // can simply drop the clone.
                    m_editDevice = m_device.Clone() as DevInst;
                    this.DataContext = m_editDevice;
                }
                // The serial number display is built from the stored device, not from the clone.
                ConfigureSerialNumberDisplay(m_device);
            }
        }

        /// <summary>
        /// Gets the locks on resources required for editing the content and its referenced objects.
        ///
        /// This method is called when a content view is switched to another.
        /// </summary>
        /// <returns>The locks on resources.</returns>
        public List<Lock> AcquireLocks()
        {
            m_locks = new List<Lock>();
            m_locks.Add(new Lock(SELLELIN.valreNo.EditModel.EditCommands.LockType.HWObject, m_device.DevicePath));
            return m_locks;
        }

        /// <summary>
        /// Applies the changes on the content.
        /// </summary>
        /// <returns>Command object containing one or more change commands.</returns>
        /// <exception cref="ValidationException">Already exists.</exception>
        public EditCommand ApplyChanges()
        {
            string msg;
            if (IsInvalidFields(out msg))
                throw new ValidationException(msg);

            // The Ethernet port combo box is not data-bound, so its text is copied into the clone
            // by hand.
            if (m_device.IsRootEIPModule())
                m_editDevice.EthernetPort = EthernetPortSelection.Text;

            if (m_device.parent.NetworkRequiresChannel)
            {
                if (ChannelAItem.IsChecked == true)
                    m_editDevice.Channel = "A";
                else
                    m_editDevice.Channel = "B";
            }
            else
                m_editDevice.Channel = "";

            if (m_editDevice.IsIPNetwork)
            {
                if (!m_editDevice.ValidateHostAddr(IPAddress.Text))
                {
                    IPAddress.Focus();
                    msg = "The " + m_editDevice.NetworkAddressText + " is invalid.";
                    throw new ValidationException(msg);
                }
                m_editDevice.NetworkAddress = IPAddress.Text;
                // The port value is bound, so its validity is read from the binding's validation
                // error rather than parsed here.
                if ((m_editDevice.UsesIPPort) && (port.GetBindingExpression(TextBox.TextProperty).HasError))
                {
                    port.Focus();
                    msg = "The port number is invalid.";
                    throw new ValidationException(msg);
                }
            }
            else
            {
                int address;
                int addrLow;
                int addrHigh;

                // Empty or non-numeric text fails TryParse. Both range limits are inclusive. For
                // example, with limits 1 and 63, an address of 63 is accepted and 64 is rejected.
                if (!int.TryParse(Address.Text, out address))
                {
                    Address.Focus();
                    msg = "The " + m_editDevice.NetworkAddressText + " must be assigned a numeric value.";
                    throw new ValidationException(msg);
                }
                addrLow = m_device.parent.GetLowestNetworkAddressValue();
                if (address < addrLow)
                {
                    Address.Focus();
                    msg = "The " + m_editDevice.NetworkAddressText + " is less than the minimum address range:" + addrLow.ToString();
                    throw new ValidationException(msg);
                }
                addrHigh = m_device.parent.GetHighestNetworkAddressValue();
                if (address > addrHigh)
                {
                    Address.Focus();
                    msg = "The " + m_editDevice.NetworkAddressText + " is higher than the maximum address range:" + addrHigh.ToString();
                    throw new ValidationException(msg);
                }
                // The parsed integer is written back, so text such as "07" is stored as "7".
                m_editDevice.NetworkAddress = address.ToString();
            }

            // Subnet uniqueness and ModifyNetworkAddress run only when the address or channel
            // actually changed. A device is not checked against its own unchanged address.
            if ((m_editDevice.NetworkAddress != m_device.NetworkAddress) ||
                (m_editDevice.Channel != m_device.Channel))
            {
                HWObject deviceDrv;
                DevInst device;

                // The parent and the device are resolved again from the live configuration, so the
                // uniqueness check runs against the committed tree rather than the clone.
                deviceDrv = AppContainer.Config.ResolvePath(m_device.parent.DevicePath) as HWObject;
                device = AppContainer.Config.ResolvePath(m_device.DevicePath) as DevInst;
                if ((deviceDrv != null) && (!deviceDrv.IsAddressUniqueOnSubnet(device, m_editDevice.NetworkAddress, m_editDevice.Channel)))
                {
                    if (m_editDevice.IsIPNetwork)
                        IPAddress.Focus();
                    else
                        Address.Focus();

                    msg = "The " + m_editDevice.NetworkAddressText + " is already present on this network.";
                    throw new ValidationException(msg);
                }
                if (!m_editDevice.ModifyNetworkAddress())
                {
                    if (m_editDevice.IsIPNetwork)
                        IPAddress.Focus();
                    else
                        Address.Focus();
                    msg = "The " + m_editDevice.NetworkAddressText + " is invalid.";
                    throw new ValidationException(msg);
                }
            }

            if (m_editDevice.IsBridge)
            {
                // A bridge name is optional. An empty name, or one equal to the location, is
                // validated and stored as the location instead.
                if ((string.IsNullOrEmpty(m_editDevice.ConfiguredName)) ||
                    (m_editDevice.ConfiguredName == m_device.Location))
                {
                    //Bridge name is optional. So if the name user entered is empty then validate based on the location string
                    if (!m_device.parent.IsDeviceNameUniqueOnSubnet(m_device, m_editDevice.Location))
                    {
                        if (m_editDevice.IsIPNetwork)
                            IPAddress.Focus();
                        else
                            Address.Focus();

                        msg = "The bridge address is not unique on this subnet.";
                        throw new ValidationException(msg);
                    }
                    else
                    {
                        m_editDevice.ConfiguredName = m_editDevice.Location;
                        m_editDevice.Name = m_editDevice.Location;
                    }
                }
                else
                {
                    //If user name passes the validatation checks then check for uniqueness. 
                    //Check for uniqueness only if the name is changed
                    if(!Config.IsNameValid(m_editDevice.ConfiguredName, out msg))
                    {
                        name.Focus();
                        throw new ValidationException(msg);
                    }
                    else if (m_device.Name != m_editDevice.ConfiguredName && !m_device.parent.IsDeviceNameUniqueOnSubnet(m_device, m_editDevice.ConfiguredName))
                    {
                        name.Focus();
                        msg = "The bridge name is not unique on this subnet.";
                        throw new ValidationException(msg);
                    }
                    else
                        m_editDevice.Name = m_editDevice.ConfiguredName;
                }
            }
            else
            {
                if (!Config.IsNameValid(m_editDevice.ConfiguredName, out msg))
                {
                    name.Focus();
                    throw new ValidationException(msg);
                }
                else if(((m_editDevice.ConfiguredName != m_name) &&
                    (!AppContainer.Config.IsDeviceNameUnique(m_editDevice.ConfiguredName))))
                {
                    name.Focus();
                    msg = "The module name is not unique.";
                    throw new ValidationException(msg);
                }
                else
                {
                    m_editDevice.Name = m_editDevice.ConfiguredName;
                    // For non-bridge modules the global device name follows the configured name.
                    m_editDevice.GlobalDevName = m_editDevice.Name;
                }
            }

            m_editDevice.Configured = true;
            // An empty m_name means the content came from InitializeNewContent, so a create
            // command is built. A non-empty m_name means an existing module is being edited.
            if (!string.IsNullOrEmpty(m_name))
            {
                DevInst oldConfig = m_device;
                m_editDevice.IsValid = true;
                var command = new UIEditDevInstCommand(AppContainer.Config.ConfigVersion, m_device.parent.DevicePath, m_device.parent.DevicePath, oldConfig, m_editDevice);
                if(m_locks!= null)
                    command.MoveLockToUIManagedLocks(m_locks[0]);

                // Renaming a CPU also renames its references in control status, projects, maps,
                // message paths, triggers and endpoints. All of these are returned together with
                // the device edit as one command.
                if (m_editDevice.IsCPU && m_editDevice.Name != m_name)
                {
                    // check for control status devices that need to be updated for the name change.
                    AppContainer.Config.CheckForDeviceChangeInControlStatus(m_name, m_editDevice.Name, out ControlStatus status);

                    AppContainer.Config.CheckForDeviceChangeInProjects(m_name, m_editDevice.Name, out Dictionary<string, Project> projects);

                    AppContainer.Config.CheckForDeviceChangeInMaps(new UIConfigObjectFactory(), m_name, m_editDevice.Name, out Dictionary<string, Map> maps);

                    AppContainer.Config.CheckForDeviceChangeInMessagePaths(m_name, m_editDevice.Name, out Dictionary<string, MessagePath> msgPaths);

                    AppContainer.Config.CheckForDeviceChangeInTriggers(m_name, m_editDevice.Name, out Dictionary<string, Trigger> triggers);

                    AppContainer.Config.CheckForDeviceChangeInEndpoints(m_name, m_editDevice.Name, out Dictionary<string, Endpoint> endpoints);

                    return AppContainer.Config.CreateDeviceEditCommands(command, m_name, m_editDevice.Name, status, projects, maps, triggers, msgPaths, endpoints);
                }                  
                else
                    return command;
            }
            else
            {
                HWObject existing = AppContainer.Config.ResolvePhysicalPath(m_editDevice.PhysicalDevicePath) as HWObject;
                // A create is refused if anything that resolves to a device already sits at the
                // physical path.
                if (!(existing is DevInst))
                {
                    UICreateDevInstCommand chgCmd;
                    // If the parent is not a driver and is not configured yet, the parent is
                    // created first inside one composite command. The child's create command
                    // targets devDrv.DevicePath, so the parent command must come first in the
                    // composite.
                    if (!(m_device.parent is DrvInst) && !m_device.parent.Configured)
                    {
                        if (m_device.IsCPU && SystemLimits.Instance.IsControllersLimited())
                        {
                            // The controller limit is checked only when adding a CPU and only when
                            // limits are active. The check fails once the existing count reaches
                            // the limit, so a limit of 4 allows 4 controllers.
                            var controllerCountVisitor = new ControllerCountVisitor();
                            AppContainer.Config.accept(controllerCountVisitor);
                            if (controllerCountVisitor.ControllerCount >= SystemLimits.Instance.GetControllerLimit())
                            {
                                // Limits the no of controllers that can be added
                                msg = "Maximum number of controllers has been reached.";
                                throw new ValidationException(msg);
                            }
                        }

                        DevInst devDrv = m_device.parent.Clone() as DevInst;
                        var bccommand = new CompositeEditCommand(AppContainer.Config.ConfigVersion);
                        var ccommand = new UICreateDevInstCommand(AppContainer.Config.ConfigVersion, devDrv.parent.DevicePath, devDrv);
                        bccommand.AddCommand(ccommand);

                        devDrv.Configured = true;
                        //By default this is used and fixed at 5 seconds
                        devDrv.RspToMs = "5000";
                        ccommand = new UICreateDevInstCommand(AppContainer.Config.ConfigVersion, devDrv.DevicePath, m_editDevice);
                        if (m_locks != null)
                            ccommand.MoveLockToUIManagedLocks(m_locks[0]);

                        bccommand.AddCommand(ccommand);
                        return bccommand;
                    }
                    else
                    {
                        if (m_device.IsCPU && SystemLimits.Instance.IsControllersLimited())
                        {
                            var controllerCountVisitor = new ControllerCountVisitor();
                            AppContainer.Config.accept(controllerCountVisitor);
                            if (controllerCountVisitor.ControllerCount >= SystemLimits.Instance.GetControllerLimit())
                            {
                                // Limits the no of controllers that can be added
                                msg = "Maximum number of controllers has been reached.";
                                throw new ValidationException(msg);
                            }
                        }

                        chgCmd = new UICreateDevInstCommand(AppContainer.Config.ConfigVersion, m_device.parent.DevicePath, m_editDevice);
                        if (m_locks != null)
                            chgCmd.MoveLockToUIManagedLocks(m_locks[0]);
                        return chgCmd;
                    }
                }
                else
                {
                    msg = "A module at " + m_editDevice.PhysicalDevicePath + " already exists.";
                    throw new ValidationException(msg);
                }
            }
        }

        /// <summary>
        /// Processes any remaining work, such as updating state information, once the change commands
        /// have been applied.
        /// </summary>
        /// <returns>A list of the released locks or <c>null</c>.</returns>
        public List<Lock> ApplyChangesComplete()
        {
            // After the commands are applied, the device is resolved again from its new path.
            // Later edits and the key then refer to the committed instance under its possibly new
            // name.
            m_name = m_editDevice.ConfiguredName;
            m_path = m_editDevice.DevicePath;
            m_device = AppContainer.Config.ResolvePath(m_path) as DevInst;
            m_editDevice = null;
            if (m_host != null)
                m_host.Title = "Edit Module: " + m_name;
            return m_locks;
        }

        /// <summary>
        /// Cancels any changes made on the content.
        /// </summary>
        /// <returns>A list of the released locks or <c>null</c>.</returns>
        public List<Lock> CancelChanges()
        {
            m_editDevice = null;
            this.DataContext = m_device;
            // The address text boxes are not bound, so they are reset by hand when changes are
            // cancelled.
            if (m_device.IsIPNetwork)
                IPAddress.Text = m_device.NetworkAddress;
            else
                Address.Text = m_device.NetworkAddress;
            return m_locks;
        }

        /// <summary>
        /// Provides the content focus on initialization. Primarily used when switching views to
        /// facilitate keyboard interaction.
        /// </summary>
        public void GetObjectFocus()
        {
            this.name.Focus();
            this.name.SelectAll();
        }

        /// <summary>
        /// Gets the context help ID handling context sensitive help.
        /// </summary>
        /// <returns>An int value indicating the context help item.</returns>
        public int GetContextHelpID()
        {
            return SELLELIN.HelpInterface.ContextIDs.Device;
        }

        /// <summary>
        /// Check the inputs, makes the finalization with the recheck based on non-changeable
        /// parameters like device type.
        /// </summary>
        /// <returns>True or False.</returns>
        private bool IsInvalidFields(out string msg)
        {
            // An empty name skips the binding check here. IsNameValid in ApplyChanges then decides
            // on it.
            if(!string.IsNullOrEmpty(name.Text))
            {
                BindingExpression be;
                be = name.GetBindingExpression(TextBox.TextProperty);
                if (be.HasError)
                {
                    name.SelectAll();
                    name.Focus();
                    msg = be.ValidationError.ErrorContent.ToString();
                    return true;
                }
            }

            BindingExpression  be1 = timeout.GetBindingExpression(TextBox.TextProperty);
            if (be1.HasError)
            {
                timeout.SelectAll();
                timeout.Focus();
                msg = be1.ValidationError.ErrorContent.ToString();
                return true;
            }

            if (!string.IsNullOrEmpty(statusTag.Text))
            {
                if (!ProjectEditorUtil.ValidateStatusTag(statusTag.Text, out msg))
                {
                    return true;
                }
            }

            // The message is set on success too, because the out parameter must always be
            // assigned.
            msg = "Validation successful.";
            return false;
        }

        /// <summary>
        /// Exports the editable object of the content.
        /// </summary>
        /// <param name="xmlDoc">The XML document which whem used for creating and exporting the XML Element.</param>
        /// <returns>Returns the XML Element which contains the xml representation of the editable object.</returns>
        public XmlElement ExportEditableObject(XmlDocument xmlDoc)
        {
            // This reads the edit clone, so it is only meaningful while the content is editable.
            return m_editDevice.Export(xmlDoc);
        }
        #region IKeyContent Members

        /// <summary>
        /// Used to get the key of the content. This enables the content to be stored in the layout
        /// mananger and allows for searching and comparison. The returned array is independent of
        /// its contents. Changes to the array will not propogate back to the content.
        /// </summary>
        /// <returns>The array containing the primary keys of the content.</returns>
        public string[] GetKeyContent()
        {
            // The path is preferred as the key. The name is used only when no path is known.
            if (string.IsNullOrEmpty(m_path))
                return new string[] { m_name };
            else
                return new string[] { m_path };
        }

        /// <summary>
        /// Used to initialize the content of a view. This method needs to handle the creation
        /// of the content from the object passed in.
        /// </summary>
        /// <param name="module">The device.</param>
        /// <returns>An array containing the primary keys of the content.</returns>
        public static string[] CreateKeyContent(string module)
        {
            return new string[] { module };
        }

        #endregion

        #region IXMLExportable Members

        /// <summary>
        /// Exports the state information from the content in an XML format. The calling
        /// method should wrap the root node in a Content XML element.
        ///
        /// <example>
        /// XmlDocument doc = new XmlDocument();
        /// XmlElement content = doc.CreateElement("Content");
        /// content.appendChild(myContent.Export(doc));
        /// </example>
        /// The method utilizes the error first programming strategy.
        /// </summary>
        /// <param name="doc">The owning XML document used to create new nodes.</param>
        /// <returns>An XML element node containing information on the current content state.</returns>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement newElem = doc.CreateElement("DeviceEditContent");
            // Export writes the same key that GetKeyContent returns, so Import can feed it back
            // into InitializeContent.
            if (string.IsNullOrEmpty(m_path))
                newElem.SetAttribute("Path", m_name);
            else
                newElem.SetAttribute("Path", m_path);

            return newElem;
        }

        #endregion

        #region IXMLConvertable Members

        /// <summary>
        /// Initializes the content using the state information stored in the provided XML
        /// element node. This method utilizes the error first programming strategy.
        /// </summary>
        /// <param name="elem">A valid XML element containing state information.</param>
        /// <exception cref="XmlException">Unexpected XML format.</exception>
        public void Import(XmlElement elem)
        {
            try
            {
                // Any failure here, including a missing Path attribute or an unresolvable device,
                // is reported as an XmlException.
                InitializeContent(elem.Attributes.GetNamedItem("Path").Value);
            }
            catch (Exception e)
            {
                throw new XmlException("Unexpected XML format at DeviceEditContent.Import(XmlElement)", e);
            }
        }

        #endregion

        private void UpdateSerialNumber_Click(object sender, RoutedEventArgs e)
        {
            if(AppContainer.CurAppliance.IsConnected)
            {
                // A device that has not been saved has an empty m_name and no path on the
                // appliance to query yet.
                if (string.IsNullOrEmpty(m_name))
                {
                    AppContainer.ShowMessageBox("You must save the controller updating the serial number.", "Warning", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                if (editDlg != null)
                    editDlg.busy.StartBlocking("Updating controller serial number...");
                var command = new GetDevInfoCommand(m_device.Path);
                // The response is dispatched back to this control's dispatcher, so
                // GetDevInfoResult can touch UI elements.
                AppContainer.commClient.SendCommandAsync(command, null, GetDevInfoResult, this.Dispatcher);
            }
        }
        void GetDevInfoResult(CommandResponse resp, object contextObj)
        {
            // Blocking is stopped first, whatever the outcome, so that the message boxes below are
            // not left behind the busy overlay.
            if (editDlg != null)
                editDlg.busy.StopBlocking();
            if (resp.Status == CommandResponse.CommandStatus.Success)
            {
                if (resp is GetDevInfoResponse getDevInfoResp)
                {
                    // A serial number and vendor ID that are both zero are treated as no
                    // controller reached.
                    if (getDevInfoResp.SerialNum == 0 && getDevInfoResp.VendorId == 0)
                    {
                        AppContainer.ShowMessageBox("Could not connect to controller", "Error");
                    }
                    else
                    {
                        // The edit clone is preferred, so the new serial number becomes part of
                        // the pending edit. The stored device is used only in read-only mode, when
                        // no clone exists.
                        CLXBPDevInst editedDevice = m_editDevice as CLXBPDevInst;
                        if (editedDevice == null)
                            editedDevice = m_device as CLXBPDevInst;
                        if(editedDevice != null)
                        {
                            // Serial numbers are compared as uppercase hex without leading zeros.
                            // For example, 6699 becomes "1A2B" and must match the stored string
                            // exactly.
                            if (getDevInfoResp.SerialNum.ToString("X") == editedDevice.SerialNo)
                            {
                                AppContainer.ShowMessageBox("Serial number did not change.", "Information");
                            }
                            else
                            {
                                editedDevice.SerialNo = getDevInfoResp.SerialNum.ToString("X");
                                editedDevice.VendorID = getDevInfoResp.VendorId.ToString("X");
                                // The display is refreshed from the clone here, whereas the
                                // ReadOnly setter uses the stored device.
                                ConfigureSerialNumberDisplay(m_editDevice);
                                AppContainer.ShowMessageBox("Serial number updated", "Success");
                            }
                        }
                        
                    }
                }
                else
                {
                    AppContainer.ShowMessageBox("GetDevInfoCommand failed. Invalid response.", "Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            else
            {
                AppContainer.ShowMessageBox("GetDevInfoCommand failed. " + resp.FailureReason, "Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
    }
}
