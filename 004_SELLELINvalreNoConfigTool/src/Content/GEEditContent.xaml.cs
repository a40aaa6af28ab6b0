using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Xml;

using SELLELIN.Tools;
using SELLELIN.valreNo.ConfigTool.Layout;

using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.DeviceClasses;
using SELLELIN.valreNo.EditModel.EditCommands;

namespace SELLELIN.valreNo.ConfigTool.Content
{
    /// <summary>
    /// Interaction logic for GEEditContent.xaml
    /// </summary>
    public partial class GEEditContent : ConfigToolContent, IEditableContent
    {
        #region Constructors
        public GEEditContent()
            : base()
        {
            this.DisplayScope = ProjectType.BF_OFFLINE | ProjectType.BF_ONLINE;
            InitializeComponent();
        }
        #endregion


        #region Private Fields
        private string m_name;
        private string m_path;
        private GETcpDevInst m_device;
        private GETcpDevInst m_editDevice;
        private List<Lock> m_locks;
        private SELLELIN.Controls.ViewPaneLibrary.ViewPane m_host;
        private bool m_readonly;
        #endregion


        #region Public Methods
        /// <summary>
        /// Sets up the panel for a new device. m_name and m_path stay empty, which ApplyChanges
        /// later takes to mean create. The default name gets a numeric suffix so that it is not
        /// already used by another device.
        /// </summary>
        public void InitializeNewContent(GETcpDevInst device)
        {
            m_device = device;
            m_name = string.Empty;
            m_path = string.Empty;

            m_device.ConfiguredName = StringUtility.GetUniqueNameAddNumeric(device.GetDefaultNamePrefix(), new StringUtility.CheckForNameUsed(AppContainer.Config.CheckForDevNameUsed));
            m_device.PlcType = GETcpPlcType.GE_9070;
            m_device.ConnTo = 10000;
            m_device.RspToMs = "10000";
            m_device.Retries = 5;
            m_device.Password = null;
        }

        /// <summary>
        /// A leading backslash marks a device path; anything else is taken as a device name. An
        /// empty string throws before either branch runs.
        /// </summary>
        public void InitializeContent(string name)
        {
            // name may be either a device name or a device path.
            if (name[0] == '\\')
            {
                m_path = name;
                m_device = AppContainer.Config.ResolvePath(name) as GETcpDevInst;
                m_name = m_device.Name;
            }
            else
            {
                m_name = name;
                m_device = AppContainer.Config.ResolvePath(name) as GETcpDevInst;
            }

            // The IP address and password controls are filled by hand because they have no
            // binding, and ApplyChanges copies them back onto the clone the same way.
            IPAddress.Text = m_device.IPAddr;
            password.Password = m_device.Password;
            DataContext = m_device;
        }

        public SELLELIN.Controls.ViewPaneLibrary.ViewPane Host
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

        public bool ReadOnly
        {
            get
            {
                return m_readonly;
            }
            set
            {
                m_readonly = value;
                name.IsEnabled = !m_readonly;
                IPAddress.IsEnabled = !m_readonly;
                PLCType.IsEnabled = !m_readonly;
                connectionTimeout.IsEnabled = !m_readonly;
                responseTimeout.IsEnabled = !m_readonly;
                Retries.IsEnabled = !m_readonly;
                password.IsEnabled = !m_readonly;

                // If we are being put into edit mode, we need to create a clone for editing.
                if (!m_readonly)
                {
                    // Edits go to a clone so that the stored device stays unchanged until a
                    // command is applied; CancelChanges discards the clone and rebinds to
                    // m_device. If ReadOnly is never set to false, m_editDevice stays null and
                    // ApplyChanges cannot proceed.
                    m_editDevice = m_device.Clone() as GETcpDevInst;
                    DataContext = m_editDevice;
                }
            }
        }

        /// <summary>
        /// The lock covers the device's own tree, identified by its device path.
        /// </summary>
        public List<Lock> AcquireLocks()
        {
            m_locks = new List<Lock>();
            m_locks.Add(new Lock(LockType.HWObject, m_device.DevicePath));
            return m_locks;
        }


        /// <summary>
        /// Builds an undoable command from the clone. Field validation, address, address uniqueness
        /// and name uniqueness run in that order, each focusing the offending control and throwing
        /// ValidationException on the first failure. An empty m_name means the panel was opened for
        /// a new device and a create command is returned; otherwise an edit command is returned.
        /// </summary>
        public EditCommand ApplyChanges()
        {
            string msg;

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

            // The typed address is copied onto the clone before GetLocation, so Location and
            // PhysicalDevicePath used by the uniqueness checks below are derived from the new
            // address rather than the old one.
            m_editDevice.IPAddr = IPAddress.Text;
            m_editDevice.GetLocation();

            // If we changed the address, we need to verify that the new location is not already in use.
            if (m_editDevice.IPAddr != m_device.IPAddr)
            {
                var devtree = AppContainer.Config.ResolvePath(m_device.parent.DevicePath) as GETcpDrv;
                if (devtree == null)
                {
                    throw new ValidationException("Invalid GE Device Parent.");
                }

                // The original device, not the clone, is passed so the subnet check can skip the
                // device's own current entry when comparing locations.
                var dev = AppContainer.Config.ResolvePath(m_device.DevicePath) as DevInst;
                if (devtree != null && !(devtree.IsAddressUniqueOnSubnet(dev, m_editDevice.Location, "")))
                {
                    IPAddress.Focus();
                    msg = "A device is already present at location " + m_editDevice.Location;
                    throw new ValidationException(msg);
                }
            }

            BindingExpression be = name.GetBindingExpression(TextBox.TextProperty);
            if (be.HasError)
            {
                name.SelectAll();
                name.Focus();
                throw new ValidationException(be.ValidationError.ErrorContent.ToString());
            }

            // Make sure that the configured name is unique.
            if (m_editDevice.ConfiguredName != m_name && !AppContainer.Config.IsDeviceNameUnique(m_editDevice.ConfiguredName))
            {
                name.Focus();
                msg = "The module name is not unique.";
                throw new ValidationException(msg);
            }

            // Set the name the the configured name.
            m_editDevice.Name = m_editDevice.ConfiguredName;
            m_editDevice.GlobalDevName = m_editDevice.Name;
            m_editDevice.Configured = true;
            m_editDevice.Password = password.Password;

            // If there was originally a device, create and return an edit command, otherwise
            // create a create device command.
            if (!String.IsNullOrEmpty(m_name))
            {
                GETcpDevInst oldDevice = m_device;

                m_editDevice.IsValid = true;
                var editCommand = new UICommands.UIEditDevInstCommand(AppContainer.Config.ConfigVersion, m_device.parent.DevicePath,
                    m_device.parent.DevicePath, oldDevice, m_editDevice);
                if (m_locks != null)
                {
                    // The first lock from AcquireLocks is handed to the command so the device tree
                    // stays locked while the command runs; AcquireLocks always puts exactly one
                    // lock in the list.
                    editCommand.MoveLockToUIManagedLocks(m_locks[0]);
                }

                // A rename must also update every place that refers to the device by name: control
                // status, projects, maps, message paths, triggers and endpoints. Each check
                // collects the affected objects, and all of them are bundled with the edit
                // command.
                if (m_editDevice.Name != m_name)
                {
                    string oldName = m_name;
                    string newName = m_editDevice.Name;

                    // Create edit commands for renaming a module.
                    ControlStatus ctrlStatus;
                    Dictionary<string, Project> editedProjects;
                    Dictionary<string, Map> editedMaps;
                    Dictionary<string, EditModel.Trigger> editedTriggers;
                    Dictionary<string, MessagePath> editedMessagePaths;
                    Dictionary<string, EditModel.Adapters.Endpoint> editEndpoints;

                    AppContainer.Config.CheckForDeviceChangeInControlStatus(oldName, newName, out ctrlStatus);
                    AppContainer.Config.CheckForDeviceChangeInProjects(oldName, newName, out editedProjects);
                    AppContainer.Config.CheckForDeviceChangeInMaps(new UIConfigObjectFactory(), oldName, newName, out editedMaps);
                    AppContainer.Config.CheckForDeviceChangeInMessagePaths(oldName, newName, out editedMessagePaths);
                    AppContainer.Config.CheckForDeviceChangeInTriggers(oldName, newName, out editedTriggers);
                    AppContainer.Config.CheckForDeviceChangeInEndpoints(oldName, newName, out editEndpoints);

                    return AppContainer.Config.CreateDeviceEditCommands(editCommand, oldName, newName, ctrlStatus,
                        editedProjects, editedMaps, editedTriggers, editedMessagePaths, editEndpoints);
                }

                return editCommand;
            }
            else
            {
                // Make sure that a plc controller limit has not been exceeded.
                if (m_device.IsCPU)
                {
                    if (SystemLimits.Instance.IsControllersLimited())
                    {
                        // Search for controllers.
                        EditModel.Visitors.ControllerCountVisitor visitor = new EditModel.Visitors.ControllerCountVisitor();

                        AppContainer.Config.accept(visitor);

                        // The count taken from the whole configuration does not yet include the
                        // new device, so with a limit of 8 and 8 existing controllers creation is
                        // refused.
                        if (visitor.ControllerCount >= SystemLimits.Instance.GetControllerLimit())
                        {
                            msg = "Maximum number of controllers has been reached.";
                            throw new ValidationException(msg);
                        }
                    }
                }

                // Make sure there doesn't exist a physical device at the given location.
                if (AppContainer.Config.ResolvePhysicalPath(m_editDevice.PhysicalDevicePath) is DevInst)
                {
                    msg = "A module at " + m_editDevice.PhysicalDevicePath + " already exists.";
                    throw new ValidationException(msg);
                }

                var createCommand = new UICommands.UICreateDevInstCommand(AppContainer.Config.ConfigVersion, m_device.parent.DevicePath, m_editDevice);
                if (m_locks != null)
                {
                    createCommand.MoveLockToUIManagedLocks(m_locks[0]);
                }

                return createCommand;
            }
        }


        public List<Lock> ApplyChangesComplete()
        {
            // After a successful apply the panel switches to edit mode for the stored device: a
            // non-empty m_name makes later applies produce edit commands, and the device is
            // resolved again by path so that m_device refers to the instance now held by the
            // configuration.
            m_name = m_editDevice.ConfiguredName;
            m_path = m_editDevice.DevicePath;
            m_device = AppContainer.Config.ResolvePath(m_path) as GETcpDevInst;
            m_editDevice = null;

            if (m_host != null)
            {
                m_host.Title = "Edit Module: " + m_name;
            }

            return m_locks;
        }


        /// <summary>
        /// Restores the display from the stored device and returns the same locks so the caller can
        /// release them.
        /// </summary>
        public List<Lock> CancelChanges()
        {
            m_editDevice = null;
            DataContext = m_device;
            IPAddress.Text = m_device.NetworkAddress;
            return m_locks;
        }

        public void GetObjectFocus()
        {
            name.Focus();
            name.SelectAll();
        }

        public int GetContextHelpID()
        {
            return SELLELIN.HelpInterface.ContextIDs.Device;
        }
        #endregion


        #region Private Methods
        /// <summary>
        /// This function checks for valid bindings and returns a status message.
        /// </summary>
        /// <param name="msg">the status message is returned in this reference</param>
        /// <returns>true if there are invalid fields, false if the bindings are all valid.</returns>
        private bool IsInvalidFields(out string msg)
        {
            BindingExpression be;

            be = connectionTimeout.GetBindingExpression(TextBox.TextProperty);
            if (be.HasError)
            {
                connectionTimeout.SelectAll();
                connectionTimeout.Focus();
                msg = be.ValidationError.ErrorContent.ToString();
                return true;
            }

            be = responseTimeout.GetBindingExpression(TextBox.TextProperty);
            if (be.HasError)
            {
                responseTimeout.SelectAll();
                responseTimeout.Focus();
                msg = be.ValidationError.ErrorContent.ToString();
                return true;
            }

            be = Retries.GetBindingExpression(TextBox.TextProperty);
            if (be.HasError)
            {
                Retries.SelectAll();
                Retries.Focus();
                msg = be.ValidationError.ErrorContent.ToString();
                return true;
            }

            msg = "Validation successful.";
            return false;
        }
        #endregion

        #region IXMLExportable Implementation
        /// <summary>
        /// This function is used to export the edited object wrapped into an IEditCommand. The command
        /// can be used to add or modify a device instance in the configuration tree.
        /// </summary>
        /// <param name="xmlDoc">the xml document used to create elements</param>
        /// <returns>an XmlElement</returns>
        public XmlElement ExportEditableObject(XmlDocument xmlDoc)
        {
            return m_editDevice.Export(xmlDoc);
        }

        /// <summary>
        /// This function returns a array of strings that identify the object. This function is used
        /// by the Control Status Editor and the ViewPanes in MDI documents.
        /// </summary>
        /// <returns>an array of strings that contain path components to the device</returns>
        public string[] GetKeyContent()
        {
            // The key matches Export: the path when one is known, otherwise the name, so both
            // methods identify the panel the same way.
            if (String.IsNullOrEmpty(m_path))
            {
                return new string[] { m_name };
            }
            else
            {
                return new string[] { m_path };
            }
        }


        /// <summary>
        /// This function can be used by an application to quickly create an array of strings that identify the object.
        /// </summary>
        public static string[] CreateKeyContent(string module)
        {
            return new string[] { module };
        }

        /// <summary>
        /// This function exports the GE Configuration Object as an XmlElement.
        /// </summary>
        /// <param name="doc">the xml document</param>
        /// <returns>an XmlElement</returns>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement obj;

            obj = doc.CreateElement("GEEditContent");
            if (String.IsNullOrEmpty(m_path))
            {
                obj.SetAttribute("Path", m_name);
            }
            else
            {
                obj.SetAttribute("Path", m_path);
            }

            return obj;
        }


        /// <summary>
        /// Any failure while reading the Path attribute or resolving the device, including a
        /// missing attribute, is reported as an XmlException with the original exception attached.
        /// </summary>
        public void Import(XmlElement elem)
        {
            try
            {
                InitializeContent(elem.Attributes.GetNamedItem("Path").Value);
            }
            catch (Exception e)
            {
                throw new XmlException("Unexpected XML format at DeviceEditContent.Import(XmlElement)", e);
            }
        }
        #endregion
    }
}
