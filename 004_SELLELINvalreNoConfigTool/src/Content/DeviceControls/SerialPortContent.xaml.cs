using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Shapes;
using SELLELIN.valreNo.EditModel;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.ConfigTool.UICommands;
using SELLELIN.valreNo.EditModel.DeviceClasses;
using System.Xml;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.HWModel;

namespace SELLELIN.valreNo.ConfigTool.Content.DeviceControls
{
    /// <summary>
    /// Interaction logic for SerialPortContent.xaml
    /// </summary>
    public partial class SerialPortContent : ConfigToolContent, IEditableContent
    {
        string m_oldAutoName;

        string m_path;

        string m_name;

        SerialPort m_device;

        SerialPort m_editDevice;

        List<SELLELIN.valreNo.EditModel.EditCommands.Lock> m_locks;

        ICustomContent m_customContent = null;

        bool m_readonly;

        ViewPane m_host;

        /// <summary>
        /// The standard constructor
        /// </summary>
        public SerialPortContent()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initialize a new device content
        /// </summary>
        /// <param name="device"></param>
        public bool InitializeNewContent(SerialPort device)
        {
            FillPortMenu();
            m_device = device;

            if (!InitType(m_device))
            {
                return false;
            }

            // Defaults for a new port: 19200 baud, 8 data bits, 1 stop bit, no parity, no RS-485
            // transmit mode.
            m_device.Baud = "19200";
            m_device.DataBits = "8";
            m_device.StopBits = "1";
            m_device.Parity = "None";
            m_device.RS485TX = "None";
            Port.Text = "COM" + device.Port.ToString();

            // Initial name is the parent display name plus the port text, for example
            // "Unit1.COM3".
            m_device.ConfiguredName = m_device.parent.DisplayName + "." + Port.Text;
            DataContext = m_device;
            // Remembered so later port changes can tell whether the name is still automatic or was
            // typed by the user.
            m_oldAutoName = m_device.CreateAutoName(Port.Text);

            return true;
        }

        /// <summary>
        /// Initialize the content to show / edit a serial port
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool InitializeContent(string path)
        {
            FillPortMenu();
            m_path = path;

            // Returns null if the path does not resolve to a serial port; InitType and the lines
            // after it then work on null.
            m_device = AppContainer.Config.ResolvePath(path) as SerialPort;
            if (!InitType(m_device))
            {
                return false;
            }

            m_name = m_device.ConfiguredName;
            Port.Text = "COM" + m_device.Port.ToString();
            DataContext = m_device;
            
            m_oldAutoName = m_device.CreateAutoName(Port.Text);
            return true;
        }

        private bool InitType(SerialPort device)
        {
            // Modbus serial ports get an extra mode panel, and only when the licence allows it;
            // otherwise initialisation fails.
            if (device is ModbusSerialDevInst)
            {
                if (!AppContainer.LicenseActivation.IsModbusSerialLicensed())
                {
                    return false;
                }

                ModbusSerialControl plcControl = new ModbusSerialControl();
                customContentHolder.Children.Add(plcControl);
                m_customContent = plcControl;
                customContentHolder.Visibility = System.Windows.Visibility.Visible;
            }

            return true;
        }

        /// <summary>
        /// Update the custom content
        /// </summary>
        /// <param name="dev"></param>
        private void UpdateCustomContent(SerialPort dev)
        {
            if (m_customContent != null)
            {
                m_customContent.Load(dev);
            }
        }

        /// <summary>
        /// Sets a pointer to the reference of viewpane that hosts this object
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
                // Forwards the host so embedded content that is itself a pane can close or retitle
                // it.
                if (m_customContent is IPaneContent)
                {
                    (m_customContent as IPaneContent).Host = value;
                }
            }
        }

        public bool ReadOnly
        {
            get { return m_readonly; }

            set
            {
                m_readonly = value;
                name.IsEnabled = !m_readonly;
                Port.IsEnabled = !m_readonly;
                Baud.IsEnabled = !m_readonly;
                DataBits.IsEnabled = !m_readonly;
                StopBits.IsEnabled = !m_readonly;
                Parity.IsEnabled = !m_readonly;
                RS485TX.IsEnabled = !m_readonly;

                if (m_customContent != null)
                {
                    m_customContent.ReadOnly = value;
                }

                // Entering edit mode always works on a clone, so the shown device stays untouched
                // until the edit command is applied or cancelled.
                if (m_readonly == false)
                {
                    // Clone the device; entering edit mode again also starts from the stored
                    // device state.
                    m_editDevice = m_device.Clone() as SerialPort;

                    DataContext = m_editDevice;
                    UpdateCustomContent(m_editDevice);
                }
            }
        }

        /// <summary>
        /// Prepare for new locks and clear the m_locks
        /// </summary>
        /// <returns></returns>
        public List<Lock> AcquireLocks()
        {
            // Maintain the lock here
            m_locks = new List<Lock>();
            // One lock on the device path; ApplyChanges later hands over m_locks[0], so this lock
            // must stay first.
            m_locks.Add(new Lock(LockType.HWObject, m_device.Path));

            return m_locks;
        }

        /// <summary>
        /// Apply the changes
        /// </summary>
        /// <returns></returns>
        public EditCommand ApplyChanges()
        {
            // Get custom content validation done first
            string message;
            // Custom content is validated before anything else so its message is reported ahead of
            // port or name errors.
            if ((m_customContent != null) && !m_customContent.Valid(out message))
            {
                throw new ValidationException(message);
            }

            if(m_customContent != null)
            {
                m_customContent.ApplyChanges();
            }

            // Get the port
            string portname = Port.Text;
            // Any text not of the form "COM<n>" falls back to port 1; TryParse writes straight
            // into the edit copy's Port field.
            if (string.IsNullOrEmpty(portname) || !portname.StartsWith("COM") || !Int32.TryParse(portname.Substring(3), out m_editDevice.Port))
            {
                m_editDevice.Port = 1;
            }
         
            // Evaluate the name
            BindingExpression binding = name.GetBindingExpression(TextBox.TextProperty);
            // Binding errors come from exceptions thrown by the ConfiguredName setter
            // (ValidatesOnExceptions).
            if (binding.HasError)
            {
                name.SelectAll();
                name.Focus();
                // The parent satements will alarm the user
                throw new ValidationException(binding.ValidationError.ErrorContent.ToString());
            }

            // Uniqueness is checked only when the name changed; m_name is null for a new port, so
            // a new port is always checked.
            if (m_editDevice.ConfiguredName != m_name)
            {
                if (!AppContainer.Config.IsDeviceNameUnique(m_editDevice.ConfiguredName))
                {
                    name.Focus();
                    throw new ValidationException(
                      "The port name is not unique in the device.");
                }

                if (!AppContainer.Config.SerialPorts.IsSerialPortNameUnique(m_editDevice.ConfiguredName))
                {
                    name.Focus();
                    throw new ValidationException(
                      "The port name is not unique among the serial ports.");
                }
            }
            m_editDevice.Name = m_editDevice.ConfiguredName;

            // Port must be unique if type is new or if a type already exists and the user has changed the port id.
            if (string.IsNullOrEmpty(m_path) || m_device.Port != m_editDevice.Port)
            {
                if (AppContainer.Config.SerialPorts.IsPortInUse(m_editDevice.Port))
                {
                    throw new ValidationException(Port.Text + " is in use");
                }
            }

            // A path means an edit of an existing port; otherwise a create command under the
            // parent is returned.
            if (!string.IsNullOrEmpty(m_path))
            {
                m_editDevice.IsValid = true;
                EditCommand command = new UIEditDevInstCommand(
                    AppContainer.Config.ConfigVersion,
                    m_device.parent.DevicePath,
                    m_device.parent.DevicePath,
                    m_device,
                    m_editDevice);
                if (m_locks != null)
                {
                    // Ownership of the device lock passes to the command, so the UI no longer
                    // manages that lock.
                    command.MoveLockToUIManagedLocks(m_locks[0]);
                }
                return command;
            }


            return new CreateDevInstCommand(
                AppContainer.Config.ConfigVersion,
               m_editDevice.parent.Path,
                m_editDevice);
        }

        /// <summary>
        /// Clean up some things
        /// </summary>
        public List<Lock> ApplyChangesComplete()
        {
            // Reloads from the stored config by the edit copy's path, so the view shows the
            // applied state, and a new port now has a path.
            m_path = m_editDevice.Path;
            m_device = AppContainer.Config.ResolvePath(m_path) as SerialPort;
            m_name = m_device.ConfiguredName;
            DataContext = m_device;

            UpdateCustomContent(m_device);

            if (m_host != null)
            {
                m_host.Title = "Edit Serial Port: " + m_path;
            }

            return m_locks;
        }

        /// <summary>
        /// Cancel change
        /// </summary>
        public List<Lock> CancelChanges()
        {
            // Discards the edit copy by rebinding to the stored device; the next edit clones the
            // stored device again.
            m_device = AppContainer.Config.ResolvePath(m_path) as SerialPort;
            DataContext = m_device;
            UpdateCustomContent(m_device);
            return m_locks;
        }

        /// <summary>
        /// Get focus on the control
        /// </summary>
        public void GetObjectFocus()
        {
            name.Focus();
            name.SelectAll();
        }

        /// <summary>
        /// Get context help ID
        /// </summary>
        /// <returns></returns>
        public int GetContextHelpID()
        {
            return 1;
        }

        /// <summary>
        /// Export content - this is used to export editable objects only
        /// </summary>
        public XmlElement ExportEditableObject(XmlDocument xmlDoc)
        {
            return (m_editDevice as ConfigObject).Export(xmlDoc);
        }

        /// <summary>
        /// Get device name
        /// </summary>
        /// <returns></returns>
        public string[] GetKeyContent()
        {
            return new string[] { m_path };
        }

        public static string[] CreateKeyContent(string path)
        {
            return new string[] { path };
        }

        #region IXMLConvertable Members

        /// <summary>
        /// Export view state via XML
        /// </summary>
        /// <param name="doc"></param>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = doc.CreateElement("SerialPortContent");
            elem.SetAttribute("Port", m_path);

            return elem;
        }

        /// <summary>
        /// Import view state via XML
        /// </summary>
        /// <param name="elem"></param>
        public void Import(XmlElement elem)
        {
            try
            {
                // A missing Port attribute throws and is wrapped as an XmlException; a false
                // result means a licence failure.
                if (!InitializeContent(elem.Attributes.GetNamedItem("Port").Value))
                {
                    throw new LicenseException("License exception.");
                }
            }
            catch (LicenseException)
            {
                // Rethrown unchanged so licence failures are not reported as XML format errors.
                throw;
            }
            catch (Exception ex)
            {
                throw new XmlException("Unexpected XML format at SerialPortContent.Import(XmlElement)", ex);
            }
        }

        /// <summary>
        /// Populates the port menu
        /// </summary>
        private void FillPortMenu()
        {
            if (AppContainer.CurAppliance == null || AppContainer.Config.SerialPorts == null)
            {
                return;
            }

            // Items are rebuilt as COM1 to COMn, where n is the number of configured serial ports;
            // with 3 ports that gives COM1, COM2, COM3.
            Port.Items.Clear();
            // Create the (annoying) ComBox items
            for (int port = 1; port <= AppContainer.Config.SerialPorts.DevInsts.Count; port++)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = "COM" + port.ToString();
                Port.Items.Add(item);
            }
        }

        /// <summary>
        /// Helper to maintain autonaming
        /// </summary>
        /// <param name="autoName"></param>
        private void AssignAutoName(string autoName)
        {
            // The name is only replaced while it still equals the last automatic name or is empty,
            // so names the user typed are kept.
            if (name.Text == m_oldAutoName || string.IsNullOrEmpty(name.Text))
            {
                if (m_editDevice != null)
                {
                    m_editDevice.ConfiguredName = autoName;
                }
                else
                {
                    m_device.ConfiguredName = autoName;
                }

                m_oldAutoName = autoName;
            }
        }

        /// <summary>
        /// Occurs if name field chances
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnNameChanged(object sender, RoutedEventArgs e)
        {
            // Runs on text selection changes as well, recomputing the automatic name from the
            // current port text.
            AssignAutoName(m_device.CreateAutoName(Port.Text));
        }

        /// <summary>
        /// Occurs if port id changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPortChanged(object sender, SelectionChangedEventArgs e)
        {
            // Uses the first added item; when the selection is only cleared, AddedItems is empty
            // and nothing is renamed.
            if (e.AddedItems.Count == 0)
            {
                return;
            }
            string port = (e.AddedItems[0] as ComboBoxItem).Content.ToString();
            AssignAutoName(m_device.CreateAutoName(port));
        }

        #endregion
    }
}
