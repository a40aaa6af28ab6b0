/*
 * Supplies the Modbus panel that a serial port editor embeds. Load binds the given config object
 * as the data context, ReadOnly switches the mode control on or off, and Valid always accepts.
 */
using System.Windows;
using System.Windows.Controls;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.ConfigTool.UICommands;
using SELLELIN.valreNo.EditModel.DeviceClasses;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.HWModel;

namespace SELLELIN.valreNo.ConfigTool.Content.DeviceControls
{
    /// <summary>
    /// Interaction logic for ModbusSerialControl.xaml
    /// </summary>
    public partial class ModbusSerialControl : UserControl, ICustomContent
    {
        public ModbusSerialControl()
        {
            InitializeComponent();
        }

        private bool m_readOnly;
        public bool ReadOnly
        {
            get { return m_readOnly; }
            set
            {
                m_readOnly = value;
                mode.IsEnabled = !value;
            }
        }

        public void Load(ConfigObject obj)
        {
            // Clearing first makes the bindings refresh even when the same object is loaded again,
            // because assigning the current DataContext again raises no change.
            this.DataContext = null;

            this.DataContext = obj;
        }

        public bool Valid(out string message)
        {
            // This always succeeds, so a caller's validation check never stops on this panel.
            message = "Validation successful.";
            return true;
        }

        /// <summary>
        /// Nothing to apply: the mode combo writes Mode to the loaded port through its binding.
        /// </summary>
        public void ApplyChanges()
        {
        }
    }
}
