/*
 * Provides a WPF editor panel for one Modbus device instance in the configuration. The device to
 * edit comes from InitializeNewContent (a new device with defaults) or from InitializeContent (an
 * existing device resolved by name or path). Setting ReadOnly to false clones it into a working
 * copy that the controls bind to. ApplyChanges validates the controls and turns the working copy
 * into a create or edit command that carries the lock from AcquireLocks. ApplyChangesComplete or
 * CancelChanges then ends the session and hands the locks back. Export and Import store only a
 * "Path" key, so the panel can be reopened through InitializeContent.
 */
using SELLELIN.valreNo.ConfigTool.Layout;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.DeviceClasses;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.EditModel.Visitors;
using SELLELIN.valreNo.ConfigTool.UICommands;
using Trigger = SELLELIN.valreNo.EditModel.Trigger;

namespace SELLELIN.valreNo.ConfigTool.Content
{
    /// <summary>
    /// Interaction logic for ModbusEditContent.xaml
    /// </summary>
    public partial class ModbusEditContent : ConfigToolContent, IEditableContent
    {
        /// <summary>
        /// An empty m_name marks a device that has never been saved. ApplyChanges uses this to
        /// choose between the create path and the edit path.
        /// </summary>
        private string m_name;
        /// <summary>
        /// Set only when the content was opened with a backslash-prefixed path. GetKeyContent and
        /// Export prefer it over m_name.
        /// </summary>
        private string m_path;

        /// <summary>
        /// The committed device as resolved from the configuration. Edits never touch it, and
        /// ApplyChanges passes it as the old device of an edit command.
        /// </summary>
        private ModbusDevInst m_device;
        /// <summary>
        /// Null before the first switch to editable and after ApplyChangesComplete or
        /// CancelChanges.
        /// </summary>
        private ModbusDevInst m_editDevice;  // Working dev inst.  As we move from one state to the next, we keep this device up to date.

        // List of locks acquired at the beginning of an edit session.
        private List<Lock> m_locks;

        private ViewPane m_host;
        private bool m_readonly;

        public ModbusEditContent()
        {
            // Combining both flags makes the panel available in offline and online projects.
            DisplayScope = ProjectType.BF_OFFLINE | ProjectType.BF_ONLINE;
            InitializeComponent();
        }

        /// <summary>
        /// Leaves m_name empty so ApplyChanges takes the create path. DataContext is not set here;
        /// it is bound once ReadOnly is set to false and the device is cloned.
        /// </summary>
        public void InitializeNewContent(ModbusDevInst device)
        {
            this.m_device = device;
            m_name = "";
            m_path = "";

            // Appends a number to the default prefix until the predicate reports the name as
            // unused.
            m_device.ConfiguredName = StringUtility.GetUniqueNameAddNumeric(m_device.GetDefaultNamePrefix(), AppContainer.Config.CheckForDevNameUsed);
            m_device.NodeAddr = 0;
            // The defaults pass ApplyChanges validation: timeout 5000 is within 10–10000, message
            // idle 0 is within 0–50, retries 1 is within 0–5 and node address 0 is within 0–255.
            m_device.RspToMs = "5000";
            m_device.MessageIdle = "0";
            m_device.Retries = 1;
            m_device.RegAddrType = "Normal";
            m_device.MaxDataBytes = "32";
            m_device.MaxDataByteReadGap = "1";
            m_device.SingleRegWrites = "OFF";
            m_device.CombineDifferentDataTypes = "ON";
        }

        public void InitializeContent(string name)
        {
            // A leading backslash means the argument is a device path, which is kept in m_path
            // while the display name is read from the resolved device. Any other argument is taken
            // as the name itself.
            if (name[0] == '\\')
            {
                m_path = name;
                m_device = AppContainer.Config.ResolvePath(name) as ModbusDevInst;
                
                m_name = m_device.Name;
            }
            else
            {
                m_name = name;
                m_device = AppContainer.Config.ResolvePath(name) as ModbusDevInst;
            }

            // Binds the committed device for read-only display; the ReadOnly setter later replaces
            // this with the working copy.
            DataContext = m_device;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The check keeps a second Loaded event from registering the drop handler twice on the
            // status tag box.
            if (!AppContainer.dragDropManager.IsTypeDropSubscribed(statusTag, typeof(SchemaDragObj)))
            {
                AppContainer.dragDropManager.SubscribeDrop(statusTag, typeof(SchemaDragObj), OnTagDrop);
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Pairs with the subscription in UserControl_Loaded, so the drag-drop manager keeps no
            // handler for an unloaded panel.
            AppContainer.dragDropManager.UnsubscribeDrop(statusTag);
        }

        /// <summary>
        /// Accepts only drags from a UIAutomationSchema that carry at least one entry, and uses the
        /// first entry's name. A name that fails status-tag validation shows a message box and
        /// leaves the box unchanged.
        /// </summary>
        public void OnTagDrop(DragDropUtility.DropArgs args)
        {
            TextBox target = args.SubscribedElement as TextBox;
            SchemaDragObj dragObj = args.Data as SchemaDragObj;
            if (target != null && dragObj != null && dragObj.ParentSchema is UIAutomationSchema && dragObj.Entries.Any())
            {
                String tagName = dragObj.Entries[0].Name;
                String error;
                if(!ProjectEditorUtil.ValidateStatusTag(tagName, out error))
                {
                    AppContainer.ShowMessageBox(error, "Invalid Status Tag");
                    return;
                }

                target.Text = tagName;
                target.Focus();
            }
        }

        /// <summary>
        /// Opens the automation schema anchored to the button; that schema is the source of the
        /// drags OnTagDrop accepts.
        /// </summary>
        private void OpenTagList(object sender, RoutedEventArgs e)
        {
            AppContainer.layout.OpenAutomationSchema(OpenTagListButton);
        }

        public ViewPane Host
        {
            get { return m_host; }
            set { m_host = value; }
        }

        public bool ReadOnly
        {
            get { return m_readonly; }
            // Each switch to editable clones m_device again, so any unsaved changes in a previous
            // working copy are dropped. Bindings then write only to the clone, and m_device stays
            // as committed until a command is applied.
            set
            {
                m_readonly = value;
                name.IsEnabled = !m_readonly;
                NodeAddress.IsEnabled = !m_readonly;
                Retries.IsEnabled = !m_readonly;
                timeout.IsEnabled = !m_readonly;
                MessageIdle.IsEnabled = !m_readonly;

                RegisterAddressingType.IsEnabled = !m_readonly;
                MaxDataBytes.IsEnabled = !m_readonly;
                MaxDataByteReadGap.IsEnabled = !m_readonly;
                SingleRegWrites.IsEnabled = !m_readonly;
                CombineDifferentDataTypes.IsEnabled = !m_readonly;
                statusTag.IsEnabled = !m_readonly;

                if (m_readonly == false)
                {
                    m_editDevice = m_device.Clone() as ModbusDevInst;
                    DataContext = m_editDevice;
                }
            }
        }

        /// <summary>
        /// Builds a new list holding one hardware-object lock on the device path; ApplyChanges
        /// hands element 0 to the command it creates.
        /// </summary>
        public List<Lock> AcquireLocks()
        {
            m_locks = new List<Lock>();
            m_locks.Add(new Lock(LockType.HWObject, m_device.DevicePath));

            return m_locks;
        }

        /// <summary>
        /// Requires ReadOnly to have been set to false first, because it reads and changes
        /// m_editDevice. Checks run in order, and the first failure focuses its control and throws
        /// a ValidationException before any command is built.
        /// </summary>
        public EditCommand ApplyChanges()
        {
            String errorMsg;

            // Region Validation
            Int32 nodeAddr;
            // For example, "abc" fails the parse, while "300" parses but fails the 0–255 range
            // check.
            if (!Int32.TryParse(NodeAddress.Text, out nodeAddr))
            {
                NodeAddress.Focus();
                throw new ValidationException("The Node Address entry must contain a number");
            }
            else if ((nodeAddr < 0) || (nodeAddr > 255))
            {
                NodeAddress.Focus();
                throw new ValidationException("The Node Address must be >= 0 and <= 255");
            }

            Int32 timeoutVal;
            // Bounds are inclusive: 10 and 10000 pass, 9 fails.
            if (!Int32.TryParse(this.timeout.Text, out timeoutVal))
            {
                this.timeout.Focus();
                throw new ValidationException("The Timeout entry must contain a number");
            }
            else if ((timeoutVal < 10) || (timeoutVal > 10000))
            {
                this.timeout.Focus();
                throw new ValidationException("The Timeout value must be >= 10 and <= 10000");
            }

            Int32 messageIdleVal;
            if (!Int32.TryParse(this.MessageIdle.Text, out messageIdleVal))
            {
                this.MessageIdle.Focus();
                throw new ValidationException("The Message Idle entry must contain a number");
            }
            // This is a plain if rather than else-if, which behaves the same because the parse
            // failure above always throws.
            if ((messageIdleVal < 0) || (messageIdleVal > 50))
            {
                this.MessageIdle.Focus();
                throw new ValidationException("The Message Idle value must be >= 0 and <= 50");
            }

            Int32 retriesVal;
            if (!Int32.TryParse(this.Retries.Text, out retriesVal))
            {
                this.Retries.Focus();
                throw new ValidationException("The Retries entry must contain a number");
            }
            else if ((retriesVal < 0) || (retriesVal > 5))
            {
                this.Retries.Focus();
                throw new ValidationException("The number of Retries must be >= 0 and <= 5");
            }

            // An empty status tag is allowed; only a non-empty one is validated.
            if (!string.IsNullOrEmpty(statusTag.Text) && !ProjectEditorUtil.ValidateStatusTag(statusTag.Text, out errorMsg))
            {
                throw new ValidationException(errorMsg);
            }
            // End - Validation

            DevInst devInst = AppContainer.Config.ResolvePath(m_device.parent.DevicePath) as DevInst;
            // The parent must resolve to a DevInst, since the address-uniqueness check below is
            // run on it.
            if (devInst == null)
            {
                throw new ValidationException("Invalid Modbus Device Parent.");
            }

            // Ensure the locarion (if changed) is still valid.
            m_editDevice.GetLocation();
            string error;
            // Address uniqueness is checked only for a new device or when the node differs from
            // the committed one. An unchanged node on an existing device skips the check.
            if (string.IsNullOrEmpty(m_name) || m_editDevice.Node != m_device.Node)
            {
                DevInst locationSearch = AppContainer.Config.ResolvePath(m_device.DevicePath) as DevInst;
                if (devInst != null && !devInst.IsAddressUniqueOnSubnet(locationSearch, m_editDevice.NetworkAddress, ""))
                {
                    NodeAddress.Focus();
                    error = "A device is already present at location " + m_editDevice.Location;
                    throw new ValidationException(error);
                }
            }

            // Reports errors raised by the name box's data-binding validation and selects the text
            // so it can be retyped.
            var bindingExpr = name.GetBindingExpression(TextBox.TextProperty);
            if (bindingExpr.HasError)
            {
                name.SelectAll();
                name.Focus();
                throw new ValidationException(bindingExpr.ValidationError.ErrorContent.ToString());
            }

            // The check is skipped when the name is unchanged; otherwise the device's own current
            // name would count as a clash.
            if (m_editDevice.ConfiguredName != m_name && !AppContainer.Config.IsDeviceNameUnique(m_editDevice.ConfiguredName))
            {
                name.Focus();
                error = "The module name is not unique.";
                throw new ValidationException(error);
            }

            // Copies the configured name into both runtime names and marks the device as
            // configured before it goes into a command.
            m_editDevice.Name = m_editDevice.ConfiguredName;
            m_editDevice.GlobalDevName = m_editDevice.Name;
            m_editDevice.Configured = true;

            EditCommand command;
            // A non-empty m_name means an existing device, so an edit command replaces the old
            // device with the working copy under the same parent.
            if (! String.IsNullOrEmpty(m_name))
            {
                ModbusDevInst oldDevice = m_device;
                m_editDevice.IsValid = true;

                command = new UIEditDevInstCommand(AppContainer.Config.ConfigVersion, m_device.parent.DevicePath, m_device.parent.DevicePath, oldDevice, m_editDevice);
                // m_locks is null if AcquireLocks was never called; otherwise the command takes
                // ownership of the single device lock.
                if (m_locks != null)
                {
                    command.MoveLockToUIManagedLocks(m_locks[0]);
                }

                // Handle creating/deleting status tags as appropriate dependent on if register addressing was changed in/to 32-bit
                if ((oldDevice.RegAddrType == "32bit" && m_editDevice.RegAddrType != "32bit") ||
                    (m_editDevice.RegAddrType == "32bit" && oldDevice.RegAddrType != "32bit"))
                {
                    // Reached only when addressing changes to or from "32bit", e.g. "Normal" to
                    // "32bit", but not "Normal" to "Normal". Tag edits are gathered first and the
                    // device edit is appended after them; with no tag edits, the plain command is
                    // kept.
                    CompositeEditCommand c = new CompositeEditCommand(AppContainer.Config.ConfigVersion);
                    m_editDevice.GetRegAddrTypeChangeTagEdits(AppContainer.Config, c);
                    if (c.Count > 0)
                    {
                        c.AddCommand(command);
                        command = c;
                    }
                }
                
                // On a rename, each dependent area is scanned for references to the old name.
                // CreateDeviceEditCommands combines the results with the device command, and that
                // result is returned at once.
                if (m_editDevice.Name != m_name)
                {
                    // Check for changes in control status tags, projects, and maps.
                    Dictionary<String, Project> newProjects;
                    Dictionary<String, Map> newMaps;
                    Dictionary<String, Trigger> newTriggers;
                    Dictionary<String, MessagePath> newMsgPaths;
                    Dictionary<String, EditModel.Adapters.Endpoint> newEndpoints;
                    ControlStatus newControlStatus;
                    AppContainer.Config.CheckForDeviceChangeInControlStatus(m_name, m_editDevice.Name, out newControlStatus);
                    AppContainer.Config.CheckForDeviceChangeInProjects(m_name, m_editDevice.Name, out newProjects);
                    AppContainer.Config.CheckForDeviceChangeInMaps(new UIConfigObjectFactory(), m_name, m_editDevice.Name, out newMaps);
                    AppContainer.Config.CheckForDeviceChangeInMessagePaths(m_name, m_editDevice.Name, out newMsgPaths);
                    AppContainer.Config.CheckForDeviceChangeInTriggers(m_name, m_editDevice.Name, out newTriggers);
                    AppContainer.Config.CheckForDeviceChangeInEndpoints(m_name, m_editDevice.Name, out newEndpoints);

                    // Create edit commands to update the configuration.
                    return AppContainer.Config.CreateDeviceEditCommands(command, m_name, m_editDevice.Name, newControlStatus, newProjects, newMaps, newTriggers, newMsgPaths, newEndpoints);
                }
            }
            else // Create node
            {
                // The controller limit applies only to CPU devices when limits are enabled. The
                // visitor counts controllers across the whole configuration, and the comparison
                // uses >= because the new device would add one more, e.g. limit 4 and count 4
                // rejects.
                if (m_device.IsCPU)
                {
                    if (SystemLimits.Instance.IsControllersLimited())
                    {
                        ControllerCountVisitor visitor = new ControllerCountVisitor();
                        AppContainer.Config.accept(visitor);

                        if (visitor.ControllerCount >= SystemLimits.Instance.GetControllerLimit())
                        {
                            error = "Maximum number of controllers has been reached.";
                            throw new ValidationException(error);
                        }
                    }
                }

                // Ensure there is not already a module in this spot (right-mouse click allows this, 
                // but ok & cancel buttons should not be enabled).
                //
                if (AppContainer.Config.ResolvePhysicalPath(m_editDevice.PhysicalDevicePath) is DevInst)
                {
                    // Rejects creation when the working copy's physical path already resolves to a
                    // device.
                    error = "A module at " + m_editDevice.PhysicalDevicePath + " already exists.";
                    throw new ValidationException(error);
                }

                // Creates the working copy under the committed device's parent path.
                command = new UICreateDevInstCommand(AppContainer.Config.ConfigVersion, m_device.parent.DevicePath, m_editDevice);
                if (m_locks != null)
                {
                    command.MoveLockToUIManagedLocks(m_locks[0]);
                }
            }

            return command;
        }


        /// <summary>
        /// Runs after the command has been applied. Storing the new name and path makes the next
        /// ApplyChanges take the edit path, and re-resolving gives m_device the instance now in the
        /// configuration. Returns the locks so the caller can release them.
        /// </summary>
        public List<Lock> ApplyChangesComplete()
        {
            m_name = this.m_editDevice.ConfiguredName;
            m_path = this.m_editDevice.DevicePath;
            m_device = AppContainer.Config.ResolvePath(m_path) as ModbusDevInst;
            m_editDevice = null;

            if (this.m_host != null)
            {
                m_host.Title = "Edit Node: " + m_name;
            }

            return m_locks;
        }

        /// <summary>
        /// Drops the working copy and shows the committed device again; the same lock list is
        /// returned for release.
        /// </summary>
        public List<Lock> CancelChanges()
        {
            m_editDevice = null;
            DataContext = m_device;

            return m_locks;
        }

        public void GetObjectFocus()
        {
            name.Focus();
            name.SelectAll();
        }

        public int GetContextHelpID()
        {
            return SELLELIN.HelpInterface.ContextIDs.Modbus_Device;
        }

        #region IExportable

        /// <summary>
        /// Exports the working copy, so it has a device to export only while an edit session is
        /// open.
        /// </summary>
        public XmlElement ExportEditableObject(XmlDocument xmlDoc)
        {
            return m_editDevice.Export(xmlDoc);
        }
        #endregion

        #region IKeyContent

        /// <summary>
        /// Returns a one-element key made from the path when one was set, otherwise the name,
        /// matching the value Export writes.
        /// </summary>
        public string[] GetKeyContent()
        {
            if (String.IsNullOrEmpty(m_path))
            {
                return new String[1] { m_name };
            }

            return new String[1] { m_path };
        }

        /// <summary>
        /// Builds a key of the same one-element shape from a module string, without needing an
        /// instance.
        /// </summary>
        public static string[] CreateKeyContent(string module)
        {
            return new String[1] { module };
        }
        #endregion

        #region IXMLConvertable Members

        /// <summary>
        /// Writes the same value GetKeyContent returns. Import passes it back to InitializeContent,
        /// which tells a path from a name by its leading backslash.
        /// </summary>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = doc.CreateElement("ModbusEditContent");
            if (String.IsNullOrEmpty(m_path))
            {
                elem.SetAttribute("Path", m_name);
            }
            else
            {
                elem.SetAttribute("Path", m_path);
            }

            return elem;
        }

        /// <summary>
        /// Any failure, including a missing "Path" attribute or an unresolvable device, is rethrown
        /// as an XmlException with the original as its inner exception.
        /// </summary>
        public void Import(XmlElement elem)
        {
            try
            {
                this.InitializeContent(elem.Attributes.GetNamedItem("Path").Value);
            }
            catch (Exception ex)
            {
                throw new XmlException("Unexpected XML format at ModbusEditContent.Import(XmlElement)", ex);
            }
        }

        #endregion
    }
}
