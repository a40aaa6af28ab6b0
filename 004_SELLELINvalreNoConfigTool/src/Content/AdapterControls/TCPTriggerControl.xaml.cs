/*
 * Edits a TCP trigger. Load binds the trigger, and ReadOnly toggles the protocol, port and header
 * controls. Valid checks the port text and, when multicast sending is on, the multicast address.
 * Unchecking multicast clears the address text so a stale value is not left in the box.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.Tools;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;


namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
	public partial class TCPTriggerControl : UserControl, ITriggerContent, IPaneContent
	{
        private TCPTrigger m_trigger;

        public TCPTriggerControl()
        {
            InitializeComponent();
        }

        public bool ReadOnly
        {
            get
            {
                // Read-only state is read back from the port box alone.
                return !this.port.IsEnabled;
            }
            set
            {
                this.protocolControl.IsEnabled = !value;
                this.port.IsEnabled = !value;
                this.expectHeaderButton.IsEnabled = !value;
            }
        }

        public void Load(SELLELIN.valreNo.EditModel.Trigger trigger)
        {
            m_trigger = trigger as TCPTrigger;
            this.DataContext = null;
            this.DataContext = m_trigger;
        }

        public bool Valid(out string message)
        {
            // Parsing as a ushort limits ports to 0 through 65535, so text such as "70000" fails.
            if (String.IsNullOrEmpty(port.Text) || ushort.TryParse(port.Text, out ushort p) == false)
            {
                message = "You must specify a valid port for your TCP trigger.";
                return false;
            }

            // An unset checkbox counts as unchecked, which skips the multicast checks.
            if (this.sendMulticast.IsChecked.GetValueOrDefault(false))
            {
                // IsValid is checked first so that IPAddress.Parse below only sees text the
                // address control accepted.
                if (this.multicastAddress.IsValid == false)
                {
                    message = "Invalid multicast address.";
                    return false;
                }

                if (IPAddressUtility.IsInRange(IPAddress.Parse(this.multicastAddress.Text), IPAddress.Parse("224.0.0.0"), IPAddress.Parse("239.255.255.255")) == false)
                {
                    message = "Multicast address is out of range. Valid multicast addresses are between 224.0.0.0 and 239.255.255.255";
                    return false;
                }
            }

            message = "Validation successful.";
            return true;
        }

        public void ApplyChanges()
        {
        }

        public ViewPane Host
        {
            get;
            set;
        }

        private void sendMulticast_Unchecked(object sender, RoutedEventArgs e)
        {
            multicastAddress.Text = null;
        }
    }
}
