/*
 * Edits a TCP endpoint. Load binds the endpoint to the form, and ReadOnly toggles the protocol,
 * host, port and header controls. Valid checks the raw text of the host, port and retry delay
 * fields in that order and reports the first failure.
 */
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
	public partial class TCPEndpointControl : UserControl, ICustomContent, IPaneContent
	{
        public TCPEndpointControl()
        {
            InitializeComponent();
        }

        public bool ReadOnly
        {
            get
            {
                // Reports read-only only when both the host and port boxes are disabled, which is
                // the state the setter leaves them in.
                return !this.host.IsEnabled && !this.port.IsEnabled;
            }
            set
            {
                this.protocolControl.IsEnabled = !value;
                this.host.IsEnabled = !value;
                this.port.IsEnabled = !value;
                this.sendHeaderButton.IsEnabled = !value;
            }
        }

        private TCPEndpoint m_endpoint;
		public void Load(ConfigObject obj)
		{
			this.m_endpoint = obj as TCPEndpoint;
			// Resetting to null forces a rebind even if the same endpoint is loaded again. A
			// non-TCP object binds null.
			this.DataContext = null;
			this.DataContext = this.m_endpoint;
		}

		/// <summary>
		/// Returns true when valid. The port must parse as a ushort, so "70000" and "-1" fail while
		/// values from 0 to 65535 pass. The retry delay must be a non-negative int, so "-5" fails
		/// and "0" passes.
		/// </summary>
		public bool Valid(out string message)
		{
			if (String.IsNullOrEmpty(this.host.Text))
			{
				message = "The host was not specified for your TCP endpoint.";
				return false;
			}
			else if (String.IsNullOrEmpty(this.port.Text) ||
					ushort.TryParse(this.port.Text, out ushort p) == false)
			{
				message = "You must specify a valid port for your TCP endpoint.";
				return false;
			}
            else if (int.TryParse(this.retryDelay.Text, out int delay) == false)
            {
                message = "Retry delay must be an integer value.";
                return false;
            }
            else if(delay < 0)
            {
                message = "Retry delay must be greater than or equal to 0.";
                return false;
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
    }
}
