/*
 * Hosts the WPF editor for one Siemens S7 device instance and turns its input into a configuration
 * edit command. InitializeNewContent or InitializeContent sets the device and binds it. Setting
 * ReadOnly to false clones it into m_editDevice, which the bindings then edit. AcquireLocks,
 * ApplyChanges and then ApplyChangesComplete (or CancelChanges) form one edit cycle. ApplyChanges
 * validates the fields and returns either a create command or an edit command, which may include
 * rename updates. Export and Import save and restore only the device key, so a pane can be
 * reopened on the same device.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml;
using SELLELIN.Tools;
using SELLELIN.valreNo.ConfigTool.Layout;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using Adapters = SELLELIN.valreNo.EditModel.Adapters;
using DeviceClasses = SELLELIN.valreNo.EditModel.DeviceClasses;
using EditCommands = SELLELIN.valreNo.EditModel.EditCommands;
using ViewPaneLibrary = SELLELIN.Controls.ViewPaneLibrary;
using Visitors = SELLELIN.valreNo.EditModel.Visitors;

namespace SELLELIN.valreNo.ConfigTool.Content
{
    /// <summary>
    /// Contains editors for a Siemens S7 module.
    /// </summary>
    public partial class SiemensS7EditContent : ConfigToolContent, IEditableContent, IConfigToolCommand,
        ViewPaneLibrary.IPaneContent, ViewPaneLibrary.IKeyContent, IXMLConvertable, IXMLExportable
    {
        /// <summary>
        /// Name the content was opened with. An empty value marks a device not yet in the
        /// configuration, which makes ApplyChanges build a create command instead of an edit
        /// command.
        /// </summary>
        string m_name;
        /// <summary>
        /// Set only when InitializeContent receives a backslash-prefixed path. GetKeyContent and
        /// Export prefer it over m_name.
        /// </summary>
        private string m_path;
        /// <summary>
        /// Device as currently held by the configuration. ApplyChanges compares against it to
        /// detect changed addressing and to build the edit command.
        /// </summary>
        DeviceClasses.SiemensS7DevInst m_device;
        /// <summary>
        /// Working copy created when ReadOnly becomes false. ApplyChanges, ApplyChangesComplete and
        /// ExportEditableObject all read it, so an edit cycle depends on that setter having run.
        /// </summary>
        DeviceClasses.SiemensS7DevInst m_editDevice;
        /// <summary>
        /// Filled by AcquireLocks. ApplyChanges hands only its first entry to the command, and the
        /// complete and cancel calls return the list to the caller.
        /// </summary>
        List<Lock> m_locks;
        ViewPaneLibrary.ViewPane m_host;
        bool m_readonly;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public SiemensS7EditContent()
        {
            // The pane is shown for both offline and online projects.
            DisplayScope = ProjectType.BF_OFFLINE | ProjectType.BF_ONLINE;
            InitializeComponent();
        }

        /// <summary>
        /// Initializes the edit content with a new device.
        /// </summary>
        /// <param name="device">The new device.</param>
        public void InitializeNewContent(DeviceClasses.SiemensS7DevInst device)
        {
            m_device = device;
            // Empty name and path mark this as a new device for ApplyChanges and GetKeyContent.
            m_name = "";
            m_path = "";
            // Builds a name from the device's default prefix plus a number, using
            // CheckForDevNameUsed to skip names already taken.
            m_device.ConfiguredName = StringUtility.GetUniqueNameAddNumeric(
                m_device.GetDefaultNamePrefix(), AppContainer.Config.CheckForDevNameUsed);

            // Starting values for a new module: rack 0, slot 2, one retry. The response timeout is
            // stored as a string.
            m_device.RemoteRackNumber = 0;
            m_device.Slot = 2;
            m_device.Retries = 1;
            m_device.RspToMs = "5000";
        }

        /// <summary>
        /// Initializes the edit control with an existing object. 
        /// </summary>
        /// <param name="name">Either the device name or the device path</param>
        public void InitializeContent(string name)
        {
            // Paths start with a backslash, and anything else is treated as a device name. An
            // empty string makes the index access throw.
            if (name[0] == '\\')
            {
                m_path = name;
                // The cast yields null if the path does not resolve to an S7 device, and the next
                // line then throws.
                m_device = AppContainer.Config.ResolvePath(name) as DeviceClasses.SiemensS7DevInst;
                m_name = m_device.Name;
            }
            else
            {
                m_name = name;
                m_device = AppContainer.Config.ResolvePath(name) as DeviceClasses.SiemensS7DevInst;
            }
            
            // The IP address box is filled by hand rather than through the binding. ApplyChanges
            // copies its text back to the edited device.
            IPAddress.Text = m_device.IPAddr;

            // Binds the stored device until ReadOnly is set to false, which rebinds to a clone.
            DataContext = m_device;
        }

        public ViewPaneLibrary.ViewPane Host
        {
            get
            {
                return  m_host;
            }
            set
            {
                m_host = value;
            }
        }

        /// <summary>
        /// Sets this content into Readonly mode.
        /// ReadOnly content cannot be changed.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                return m_readonly;
            }
            set
            {

                // Enables or disables every input together. Only the switch to editable creates
                // the clone, and setting true again leaves the DataContext as it is.
                m_readonly = value;
                name.IsEnabled = !m_readonly;
                IPAddress.IsEnabled = !m_readonly;
                RemoteRackNumber.IsEnabled = !m_readonly;
                RemoteSlotNumber.IsEnabled = !m_readonly;
                Retries.IsEnabled = !m_readonly;
                timeout.IsEnabled = !m_readonly;
                if (!m_readonly)
                {
                    // Edits go to the clone, so the stored device stays unchanged until the
                    // returned command runs.
                    m_editDevice = m_device.Clone() as DeviceClasses.SiemensS7DevInst;
                    DataContext = m_editDevice;
                }
            }
        }

        /// <summary>
        /// Acquires the required locks before the device can be modified.
        /// </summary>
        public List<EditCommands.Lock> AcquireLocks()
        {
            // Each call replaces the previous list with a single HWObject lock on the device's
            // path.
            m_locks = new List<EditCommands.Lock>();
            m_locks.Add(new EditCommands.Lock(EditCommands.LockType.HWObject, m_device.DevicePath));
            return m_locks;
        }


        /// <summary>
        /// Gets the command required to actually update the configuration.
        /// </summary>
        /// <returns>EditCommand</returns>
        public EditCommands.EditCommand ApplyChanges()
        {
            string message;
            // Checks run in a fixed order: timeout binding, IP, rack, slot, retries, location
            // uniqueness, name binding, then name uniqueness. The first failure focuses its
            // control and throws ValidationException.
            if (IsInvalidFields(out message))
                throw new ValidationException(message);

            if (!IPAddress.IsValid)
            {
                IPAddress.Focus();
                message = "The IP address is invalid.";
                throw new ValidationException(message);
            }

            m_editDevice.IPAddr = IPAddress.Text;

            int rackNumber;
            // The parsed number is only range-checked. The edited device gets its rack value
            // through the binding.
            if (!Int32.TryParse(RemoteRackNumber.Text, out rackNumber))
            {
                RemoteRackNumber.Focus();
                throw new ValidationException("The Remote Rack entry must contain a number");
            }
            // Accepts 0 through 255 inclusive, so 256 or -1 is rejected.
            if (rackNumber < 0 || rackNumber > 255)
            {
                RemoteRackNumber.Focus();
                throw new ValidationException("The Remote Rack must be > 0 and <= 255");
            }

            int slotNumber;
            if (!Int32.TryParse(RemoteSlotNumber.Text, out slotNumber))
            {
                RemoteSlotNumber.Focus();
                throw new ValidationException("The Remote Slot entry must contain a number");
            }
            if (slotNumber < 0 || slotNumber > 255)
            {
                RemoteSlotNumber.Focus();
                throw new ValidationException("The Remote Slot must be > 0 and <= 255");
            }

            int numRetries;
            if (!Int32.TryParse(Retries.Text, out numRetries))
            {
                Retries.Focus();
                throw new ValidationException("The Retries entry must contain a number");
            }
            // Accepts 0 through 3, so 4 is rejected.
            if (numRetries < 0 || numRetries > 3)
            {
                Retries.Focus();
                throw new ValidationException("The number of Retries must be >= 0 and <= 3");
            }

            // Called before m_editDevice.Location is read by the uniqueness check and its error
            // message below.
            m_editDevice.GetLocation();
            
            // The subnet check runs only when IP, rack or slot differ from the stored device, so
            // saving an unchanged address skips it.
            if (m_editDevice.IPAddr != m_device.IPAddr ||
                m_editDevice.RemoteRackNumber != m_device.RemoteRackNumber ||
                m_editDevice.Slot != m_device.Slot)
            {
                // The device's parent must resolve to an S7 driver, or validation fails.
                var parent = AppContainer.Config.ResolvePath(m_device.parent.DevicePath) as DeviceClasses.SiemensS7Drv;
                if (parent == null)
                    throw new ValidationException("Invalid Siemens Device Parent.");
                // The device as it is currently configured, resolved by its path, is passed to the
                // subnet check together with the new location.
                var editDevice = AppContainer.Config.ResolvePath(m_device.DevicePath) as DevInst;
                if (parent != null && !parent.IsAddressUniqueOnSubnet(editDevice, m_editDevice.Location))
                {
                    IPAddress.Focus();
                    message = "A device is already present at location " + m_editDevice.Location;
                    throw new ValidationException(message);
                }
            }

            BindingExpression be = name.GetBindingExpression(TextBox.TextProperty);
            if (be.HasError)
            {
                name.SelectAll();
                name.Focus();
                throw new ValidationException(be.ValidationError.ErrorContent.ToString());
            }
            // The name is checked for uniqueness only when it differs from m_name. For a new
            // device m_name is empty, so a non-empty name is always checked.
            if (m_editDevice.ConfiguredName != m_name && AppContainer.Config.IsDeviceNameUnique(m_editDevice.ConfiguredName) == false)
            {
                name.Focus();
                message = "The module name is not unique.";
                throw new ValidationException(message);
            }
            // The runtime and global names both follow the configured name, and the device is
            // flagged as configured.
            m_editDevice.Name = m_editDevice.ConfiguredName;
            m_editDevice.GlobalDevName = m_editDevice.Name;
            m_editDevice.Configured = true;

            // A non-empty m_name means the device already exists, so an edit command is built.
            // Otherwise control falls through to the create path.
            if (!string.IsNullOrEmpty(m_name))
            {
                DevInst orignalDev = m_device;
                m_editDevice.IsValid = true;
                UICommands.UIEditDevInstCommand editDevCmd = new UICommands.UIEditDevInstCommand(
                    AppContainer.Config.ConfigVersion, m_device.parent.DevicePath, m_device.parent.DevicePath, orignalDev, m_editDevice);
                // m_locks is null if AcquireLocks was never called, and then the command gets no
                // lock.
                if (m_locks != null)
                    editDevCmd.MoveLockToUIManagedLocks(m_locks[0]);

                // On rename, references to the old name are collected from control status,
                // projects, maps, message paths, triggers and endpoints. They are then folded into
                // one combined command with the device edit.
                if (m_editDevice.Name != m_name)
                {
                    ControlStatus changedControlMap;
                    Dictionary<string, Project> changedProjects;
                    Dictionary<string, Map> changedMapsConfig;
                    Dictionary<string, Trigger> changedTriggersConfig;
                    Dictionary<string, MessagePath> changedMessagePathsConfig;
                    Dictionary<string, Adapters.Endpoint> changedEndpointObjects;

                    AppContainer.Config.CheckForDeviceChangeInControlStatus(m_name, m_editDevice.Name, out changedControlMap);
                    AppContainer.Config.CheckForDeviceChangeInProjects(m_name, m_editDevice.Name, out changedProjects);
                    AppContainer.Config.CheckForDeviceChangeInMaps(new UIConfigObjectFactory(), m_name, m_editDevice.Name, out changedMapsConfig);
                    AppContainer.Config.CheckForDeviceChangeInMessagePaths(m_name, m_editDevice.Name, out changedMessagePathsConfig);
                    AppContainer.Config.CheckForDeviceChangeInTriggers(m_name, m_editDevice.Name, out changedTriggersConfig);
                    AppContainer.Config.CheckForDeviceChangeInEndpoints(m_name, m_editDevice.Name, out changedEndpointObjects);

                    return AppContainer.Config.CreateDeviceEditCommands(editDevCmd, m_name, m_editDevice.Name,
                        changedControlMap, changedProjects, changedMapsConfig, changedTriggersConfig,
                        changedMessagePathsConfig, changedEndpointObjects);
                }

                return editDevCmd;
            }

            // A new CPU is refused when the visitor's controller count has already reached the
            // limit. For example, with a limit of 4 and 4 existing controllers, a fifth is
            // rejected.
            if (m_device.IsCPU && SystemLimits.Instance.IsControllersLimited())
            {
                Visitors.ControllerCountVisitor visitor = new Visitors.ControllerCountVisitor();
                AppContainer.Config.accept(visitor);
                if (visitor.ControllerCount >= SystemLimits.Instance.GetControllerLimit())
                {
                    message = "Maximum number of controllers has been reached.";
                    throw new ValidationException(message);
                }
            }

            // A new module cannot take a physical path that already resolves to a device instance.
            if (AppContainer.Config.ResolvePhysicalPath(m_editDevice.PhysicalDevicePath) is DevInst)
            {
                message = "A module at " + m_editDevice.PhysicalDevicePath + " already exists.";
                throw new ValidationException(message);
            }

            var addCommand = new UICommands.UICreateDevInstCommand(
                AppContainer.Config.ConfigVersion, m_device.parent.DevicePath, m_editDevice);
            if (m_locks != null)
                addCommand.MoveLockToUIManagedLocks(m_locks[0]);

            return addCommand;
        }

        /// <summary>
        /// Must be called after the edit command has been executed.
        /// </summary>
        public List<EditCommands.Lock> ApplyChangesComplete()
        {
            // Runs after the command has executed. It reloads the stored device by its new path so
            // that later edits and keys use the saved name. Clearing m_editDevice means another
            // edit needs ReadOnly set to false again.
            m_name = m_editDevice.ConfiguredName;
            m_path = m_editDevice.DevicePath;
            m_device = AppContainer.Config.ResolvePath(m_path) as DeviceClasses.SiemensS7DevInst;
            m_editDevice = null;
            if (m_host != null)
                m_host.Title = "Edit Module: " + m_name;
            return m_locks;
        }

        /// <summary>
        /// Cancels any unsaved changes.
        /// </summary>
        public List<EditCommands.Lock> CancelChanges()
        {
            // Drops the working copy and rebinds the stored device. The IP box is refilled by hand
            // because it is not bound.
            m_editDevice = null;
            DataContext = m_device;
            IPAddress.Text = m_device.NetworkAddress;

            return m_locks;
        }

        /// <summary>
        /// Gives the tool focus to a control in the pane.
        /// </summary>
        public void GetObjectFocus()
        {
            // Focuses the name box and selects its text so typing replaces it.
            name.Focus();
            name.SelectAll();
        }

        /// <summary>
        /// Gives the ID of the context help entry for this edit content.
        /// </summary>
        /// <returns>Id of the help entry</returns>
        public int GetContextHelpID()
        {
            return 1;
        }

        /// <summary>
        /// Makes sure that all text fields have been validated.
        /// </summary>
        /// <param name="msg">The entered is invalid message.</param>
        /// <returns>true if the fields are not validated</returns>
        private bool IsInvalidFields(out string msg)
        {
            // Reports a binding validation error on the timeout box, focusing and selecting it,
            // and passes the binding's error text out as the message.
            BindingExpression be = timeout.GetBindingExpression(TextBox.TextProperty);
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

        /// <summary>
        /// Exports the content of the edit content.
        /// </summary>
        public XmlElement ExportEditableObject(XmlDocument xmlDoc)
        {
            // Exports the working copy, so it needs an active edit.
            return m_editDevice.Export(xmlDoc);
        }

        /// <summary>
        /// Gets the content key of an edit content.
        /// </summary>
        public string[] GetKeyContent()
        {
            // A path is preferred as the key. A new device, or one opened by name, is keyed by its
            // name.
            if (string.IsNullOrEmpty(m_path))
                return new string[] { m_name };
            return new string[] { m_path };
        }

        public static string[] CreateKeyContent(string module)
        {
            return new string[] { module };
        }

        #region IXMLExportable Members

        public override XmlElement Export(XmlDocument doc)
        {
            // Writes the same key choice as GetKeyContent into a Path attribute, which Import
            // passes back to InitializeContent.
            XmlElement elem = doc.CreateElement("SiemensS7EditContent");
            if (string.IsNullOrEmpty(m_path))
                elem.SetAttribute("Path", m_name);
            else
                elem.SetAttribute("Path", m_path);

            return elem;
        }

        public void Import(XmlElement elem)
        {
            try
            {
                // A missing Path attribute or an unresolvable device throws here. Any such failure
                // is rethrown as XmlException with the original as inner exception.
                InitializeContent(elem.Attributes.GetNamedItem("Path").Value);
            }
            catch (Exception exc)
            {
                throw new XmlException("Unexpected XML format at DeviceEditContent.Import(XmlElement)", exc);
            }
        }
        #endregion
    }
}
