namespace SELLELIN.valreNo.ConfigTool.Content
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Xml;
    using SELLELIN.Controls;
    using SELLELIN.Controls.ViewPaneLibrary;
    using SELLELIN.Tools;
    using SELLELIN.valreNo.EditModel;
    using SELLELIN.valreNo.EditModel.Adapters;
    using SELLELIN.valreNo.EditModel.DeviceClasses;
    using SELLELIN.valreNo.EditModel.EditCommands;
    using SELLELIN.valreNo.EditModel.Visitors;
    using SELLELIN.valreNo.ConfigTool.Layout;
    using SELLELIN.valreNo.ConfigTool.UICommands;
    using Trigger = SELLELIN.valreNo.EditModel.Trigger;

    /// <summary>
    /// Interaction logic for SiemensS7EnhEditContent.xaml
    /// </summary>
    public partial class SiemensS7EnhEditContent : ConfigToolContent, IEditableContent
    {
        private string m_name;
        private string m_path;
        private SiemensS7EnhDevInst m_device;
        private SiemensS7EnhDevInst m_editDevice;
        private List<Lock> m_locks;
        private ViewPane m_host;
        private bool m_readonly;

        /// <summary>
        /// Initializes a new instance of the <see cref="SiemensS7EnhEditContent"/> class.
        /// </summary>
        public SiemensS7EnhEditContent()
        {
            DisplayScope = ProjectType.BF_ONLINE | ProjectType.BF_OFFLINE;
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new module.
        /// </summary>
        /// <param name="device">The module.</param>
        public void InitializeNewContent(SiemensS7EnhDevInst device)
        {
            // need to set the configname to a unique device for data binding
            m_device = device;
            // An empty m_name marks this content as an add. ApplyChanges builds a create command
            // rather than an edit command.
            m_name = "";
            m_path = "";
            // The name prefix gets a number appended until the name-used check passes, so each new
            // device starts with a name that is not taken.
            m_device.ConfiguredName = StringUtility.GetUniqueNameAddNumeric(device.GetDefaultNamePrefix(), new StringUtility.CheckForNameUsed(AppContainer.Config.CheckForDevNameUsed));
            // These defaults fall inside the ranges ApplyChanges enforces: port 1 to 65535, check
            // period 500 to 20000 ms, and timeout 5000 to 30000 ms.
            m_device.IPPort = 102;
            m_device.EnableTls = false;
            m_device.Ccp = 5000;
            m_device.RspToMs = "7500";
        }

        /// <summary>
        /// Initializes the device edit content object based on the
        /// specified device name or unresolved path (starting with '\')
        /// </summary>
        /// <param name="name">Name of the device</param>
        public void InitializeContent(string name)
        {
            // A leading backslash marks an unresolved path. The name is then read from the
            // resolved device, and m_path is kept so the view key and export use the path. An
            // empty name throws IndexOutOfRangeException here.
            if (name[0] == '\\')
            {
                m_path = name;
                // A missing device or one of another type gives null, and the next member access
                // throws. Import wraps that in an XmlException.
                m_device = AppContainer.Config.ResolvePath(name) as SiemensS7EnhDevInst;
                m_name = m_device.Name;
            }
            else
            {
                m_name = name;
                m_device = AppContainer.Config.ResolvePath(name) as SiemensS7EnhDevInst;
            }

            // The IP box has no binding, so its text is copied in here and read back by hand in
            // ApplyChanges.
            IPAddress.Text = m_device.IPAddr;

            DataContext = m_device;
        }

        /// <summary>
        /// Gets or sets the host of the content.  The host should be
        /// a type of <see cref="ViewPane"/> object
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
        /// Gets or sets whether the content is read only
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                return m_readonly;
            }

            set
            {
                m_readonly = value;
                this.name.IsEnabled = !m_readonly;
                this.IPAddress.IsEnabled = !m_readonly;
                this.IPPort.IsEnabled = !m_readonly;
                this.EnableTlsControl.IsEnabled = !m_readonly;
                this.ConfigCheckPeriod.IsEnabled = !m_readonly;
                this.timeout.IsEnabled = !m_readonly;

                // The working copy is made only when the form turns editable, so ApplyChanges and
                // ExportEditableObject need ReadOnly to have been set to false first; otherwise
                // m_editDevice is null.
                if (!m_readonly)
                {
                    // make a copy of the device so that we don't
                    // screw up the real one
                    m_editDevice = m_device.Clone() as SiemensS7EnhDevInst;
                    DataContext = m_editDevice;
                }
            }
        }

        /// <summary>
        /// These handlers write to the working copy, not to m_device. The checkbox binding is
        /// OneWay from whichever object is the DataContext, so the TLS choice is carried into
        /// m_editDevice by this code, and nothing is written while no working copy exists.
        /// </summary>
        private void EnableTlsControl_Checked(object sender, RoutedEventArgs e)
        {
            if (m_editDevice != null)
            {
                m_editDevice.EnableTls = true;
            }
        }

        private void EnableTlsControl_Unchecked(object sender, RoutedEventArgs e)
        {
            if (m_editDevice != null)
            {
                m_editDevice.EnableTls = false;
            }
        }

        #region IEditableContent members
        /// <summary>
        /// Acquire the locks necessary to edit parameterizable objects with validation
        /// in the content.  Locks need to be aquired even if the form is read only so
        /// that we know for sure that we aren't going to lose sync with the remote device
        /// after we disable it
        /// </summary>
        /// <returns>The list of locks</returns>
        public List<Lock> AcquireLocks()
        {
            m_locks = new List<Lock>();
            m_locks.Add(new Lock(LockType.HWObject, m_device.DevicePath));
            return m_locks;
        }


        /// <summary>
        /// Create an edit command from the user's changes without applying the command.
        /// If no command was generated because there were no vaild changes, it returns null.
        /// </summary>
        /// <returns>Command to edit the device</returns>
        /// <exception cref="ValidationException">if a failure occurred during validation</exception>
        /// <exception cref="DeviceEditException">if an exception occurred editing the device</exception>
        public EditCommand ApplyChanges()
        {
            string msg;
            // Binding errors on the timeout box are reported first, before the manual parses
            // below.
            if (IsInvalidFields(out msg))
            {
                throw new ValidationException(msg);
            }

            if (!IPAddress.IsValid)
            {
                IPAddress.Focus();
                msg = "The IP address is invalid.";
                throw new ValidationException(msg);
            }

            m_editDevice.IPAddr = IPAddress.Text;

            int ippt;
            if (!int.TryParse(IPPort.Text, out ippt))
            {
                IPPort.Focus();
                throw new ValidationException("The IP Port entry must contain a number");
            }

            if ((ippt < 1) || (ippt > 65535))
            {
                IPPort.Focus();
                throw new ValidationException("The IP Port entry must be and integer >= 1 and <= 65535");
            }

            m_editDevice.IPPort = ippt;

            int ccp;
            if (!int.TryParse(ConfigCheckPeriod.Text, out ccp))
            {
                ConfigCheckPeriod.Focus();
                throw new ValidationException("The Configuration Check Period entry must contain a number");
            }

            if ((ccp < 500) || (ccp > 20000))
            {
                ConfigCheckPeriod.Focus();
                throw new ValidationException("The Configuration Check Period entry must be >= 500 and <= 20000 milliseconds");
            }

            m_editDevice.Ccp = ccp;

            int t;
            if (!int.TryParse(timeout.Text, out t))
            {
                timeout.Focus();
                throw new ValidationException("The Timeout entry must contain a number");
            }

            if ((t < 5000) || (t > 30000))
            {
                timeout.Focus();
                throw new ValidationException("The Timeout entry must be >= 5000 and <= 30000");
            }

            m_editDevice.RspToMs = t.ToString();

            // Location is worked out from the new address before the subnet check uses it.
            m_editDevice.GetLocation();

            // The subnet clash check runs only when the address changed. An unchanged address
            // keeps its own slot and would otherwise clash with itself.
            if (m_editDevice.IPAddr != m_device.IPAddr) 
            {
                SiemensS7EnhDrv enhEth = AppContainer.Config.ResolvePath(m_device.parent.DevicePath) as SiemensS7EnhDrv;
                
                if (enhEth == null) 
                {
                    throw new ValidationException("Invalid Siemens Enhanced Device Parent.");
                }

                // The device as stored in the configuration is passed in, presumably so the check
                // can ignore its own entry.
                DevInst di = AppContainer.Config.ResolvePath(m_device.DevicePath) as DevInst;
                if (enhEth != null && !enhEth.IsAddressUniqueOnSubnet(di, m_editDevice.Location)) 
                {
                    IPAddress.Focus();
                    msg = "A device is already present at location " + m_editDevice.Location;
                    throw new ValidationException(msg);
                }
            }

            // validate the name
            BindingExpression be = name.GetBindingExpression(TextBox.TextProperty);
            if (be.HasError)
            {
                name.SelectAll();
                name.Focus();
                throw new ValidationException(be.ValidationError.ErrorContent.ToString());
            }

            // Keeping the original name is always allowed. Only a changed name is checked against
            // the rest of the configuration.
            if ((m_editDevice.ConfiguredName != m_name) && !AppContainer.Config.IsDeviceNameUnique(m_editDevice.ConfiguredName))
            {
                name.Focus();
                msg = "The module name is not unique.";
                throw new ValidationException(msg);
            }

            // The configured name becomes both the device name and the global name before the
            // command is built.
            m_editDevice.Name = m_editDevice.ConfiguredName;
            m_editDevice.GlobalDevName = m_editDevice.Name;
            m_editDevice.Configured = true;

            if (!string.IsNullOrEmpty(m_name))
            {
                // this is an edit not an add
                DevInst oldModule = m_device;
                m_editDevice.IsValid = true;

                // create the device change command
                SELLELIN.valreNo.ConfigTool.UICommands.UIEditDevInstCommand edc = new UIEditDevInstCommand(AppContainer.Config.ConfigVersion, m_device.parent.DevicePath, m_device.parent.DevicePath, oldModule, m_editDevice);

                // only carry the device lock
                if (m_locks != null)
                {
                    // Only the first lock, the device lock taken in AcquireLocks, is handed to the
                    // command; the command then manages it. A null m_locks means AcquireLocks was
                    // never called, so the command carries no lock.
                    edc.MoveLockToUIManagedLocks(m_locks[0]);
                }

                // On a rename, the edit command is wrapped together with commands that update
                // control status, projects, maps, message paths, triggers and endpoints that refer
                // to the old name, so a single undo reverts all of them.
                if (m_editDevice.Name != m_name)
                {
                    // now that were past the device editing code
                    // create the commands that handle update
                    // all references to this device in the configuration
                    ControlStatus csChanges;
                    Dictionary<string, Project> projChanges;
                    Dictionary<string, Map> mapChanges;
                    Dictionary<string, Trigger> trgChanges;
                    Dictionary<string, MessagePath> mpChanges;
                    Dictionary<string, Endpoint> epChanges;

                    AppContainer.Config.CheckForDeviceChangeInControlStatus(m_name, m_editDevice.Name, out csChanges);
                    AppContainer.Config.CheckForDeviceChangeInProjects(m_name, m_editDevice.Name, out projChanges);
                    AppContainer.Config.CheckForDeviceChangeInMaps(new UIConfigObjectFactory(), m_name, m_editDevice.Name, out mapChanges);
                    AppContainer.Config.CheckForDeviceChangeInMessagePaths(m_name, m_editDevice.Name, out mpChanges);
                    AppContainer.Config.CheckForDeviceChangeInTriggers(m_name, m_editDevice.Name, out trgChanges);
                    AppContainer.Config.CheckForDeviceChangeInEndpoints(m_name, m_editDevice.Name, out epChanges);
                    EditCommand ec = AppContainer.Config.CreateDeviceEditCommands(edc, m_name, m_editDevice.Name, csChanges, projChanges, mapChanges, trgChanges, mpChanges, epChanges);

                    return ec;
                }

                return edc;
            }
            else
            {
                // this is an add, make sure that we don't have too many controllers
                if (m_device.IsCPU && SystemLimits.Instance.IsControllersLimited())
                {
                    ControllerCountVisitor cc = new ControllerCountVisitor();

                    AppContainer.Config.accept(cc);

                    // The count taken before the add is compared with the limit. For example, with
                    // a limit of 4 and 4 controllers present, the add is refused.
                    if (cc.ControllerCount >= SystemLimits.Instance.GetControllerLimit())
                    {
                        msg = "Maximum number of controllers has been reached.";
                        throw new ValidationException(msg);
                    }
                }
 
                // check to make sure the slot is unoccupied
                if (AppContainer.Config.ResolvePhysicalPath(m_editDevice.PhysicalDevicePath) is DevInst)
                {
                    msg = "A module at " + m_editDevice.PhysicalDevicePath + " already exists.";
                    throw new ValidationException(msg);
                }

                // make a copy of the module
                SELLELIN.valreNo.ConfigTool.UICommands.UICreateDevInstCommand adc = new SELLELIN.valreNo.ConfigTool.UICommands.UICreateDevInstCommand(AppContainer.Config.ConfigVersion, m_device.parent.DevicePath, m_editDevice);

                // only carry the module lock
                if (m_locks != null)
                {
                    adc.MoveLockToUIManagedLocks(m_locks[0]);
                }

                return adc;
            }
        }

        /// <summary>
        /// Complete the changes made to the content with a vaild command
        /// </summary>
        /// <returns>List of locks</returns>
        public List<Lock> ApplyChangesComplete()
        {
            // After the command is applied, the content points at the stored device under its
            // possibly new name and path, so later keys and exports follow the rename.
            m_name = m_editDevice.ConfiguredName;
            m_path = m_editDevice.DevicePath;
            // The working copy is dropped. ReadOnly has to be set to false again before the next
            // edit.
            m_device = AppContainer.Config.ResolvePath(m_path) as SiemensS7EnhDevInst;
            m_editDevice = null;

            if (m_host != null)
            {
                m_host.Title = "Edit Module: " + m_name;
            }

            return m_locks;
        }

        /// <summary>
        /// Cancel changes made to the content
        /// </summary>
        /// <returns>List of locks to remove</returns>
        public List<Lock> CancelChanges()
        {
            m_editDevice = null;
            DataContext = m_device;
            // The IP box is reset from NetworkAddress here, while initialization uses IPAddr.
            IPAddress.Text = m_device.NetworkAddress;
            return m_locks;
        }

        /// <summary>
        /// Focus on the object in the content that has input focus
        /// </summary>
        public void GetObjectFocus()
        {
            name.Focus();
            name.SelectAll();
        }
        #endregion

        #region IContextHelp members
        /// <summary>
        /// Get the context sensitive help id.
        /// </summary>
        /// <returns>help id for control.  Called with GetContextHelpId() and returns 0
        /// if no valid context sensitive help id is present</returns>
        public int GetContextHelpID()
        {
            return 1;
        }
        #endregion

        #region private methods

        private bool IsInvalidFields(out string msg)
        {
            // validate the edit boxes
            BindingExpression be;

            be = timeout.GetBindingExpression(TextBox.TextProperty);
            if (be.HasError)
            {
                timeout.SelectAll();
                timeout.Focus();
                msg = be.ValidationError.ErrorContent.ToString();
                return true;
            }

            msg = "Validation successful.";

            return false;
        }
        #endregion

        /// <summary>
        /// Export the definition of the object as an XML element
        /// </summary>
        /// <param name="xmlDoc">The XML document to create the element in</param>
        /// <returns>An XML elment that holds this object</returns>
        public XmlElement ExportEditableObject(XmlDocument xmlDoc)
        {
            return m_editDevice.Export(xmlDoc);
        }

        /// <summary>
        /// Generate the key content for the view pane
        /// </summary>
        /// <returns>Key that uniquely identifies the object being edited and it's page</returns>
        public string[] GetKeyContent()
        {
            // A path key takes precedence over a name key. Content opened by name or created new
            // is keyed by its name.
            if (string.IsNullOrEmpty(m_path))
            {
                return new string[] { m_name };
            }
            else
            {
                return new string[] { m_path };
            }
        }

        /// <summary>
        /// Create the key content for the view pane
        /// </summary>
        /// <param name="module">Deivce name</param>
        /// <returns>Key that uniquely identifies the device being edited and it's page</returns>
        public static string[] CreateKeyContent(string module)
        {
            return new string[] { module };
        }

        /// <summary>
        /// Export the content's attributes to an XML Element
        /// derived classes can take advantage of this method to write helper tags
        /// </summary>
        /// <param name="doc">XmlDocument that holds this element</param>
        /// <returns>XmlElement holding the data</returns>
        public override XmlElement Export(System.Xml.XmlDocument doc)
        {
            XmlElement el = doc.CreateElement("SiemensS7EnhEditContent");

            // The same choice between path and name is made here as in GetKeyContent, so Import
            // can reopen the content through InitializeContent.
            if (String.IsNullOrEmpty(m_path))
            {
                el.SetAttribute("Path", m_name);
            }
            else
            {
                el.SetAttribute("Path", m_path);
            }

            return el;
        }

        /// <summary>
        /// Import the content's attributes from an XML element
        /// </summary>
        /// <param name="elem">XmlElement holding the data</param>
        public void Import(XmlElement elem)
        {
            try
            {
                // A missing Path attribute gives a NullReferenceException, which the catch turns
                // into an XmlException.
                InitializeContent(elem.Attributes.GetNamedItem("Path").Value);
            }
            catch (Exception ex)
            {
                throw new XmlException("Unexpected XML format at DeviceEditContent.Import(XmlElement)", ex);
            }
        }
    }
}
