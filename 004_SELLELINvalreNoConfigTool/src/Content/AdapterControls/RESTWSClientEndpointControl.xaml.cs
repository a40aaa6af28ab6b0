/*
 * Provides two pane editors, one for REST web service client endpoints and one for REST web
 * service triggers. In each, Load casts the incoming object, then clears and rebinds DataContext
 * so the XAML bindings work on it. The endpoint editor checks the host, port and retry delay text
 * in Valid. The trigger editor accepts everything and only records its read-only flag.
 */
using System.Windows;
using System.Windows.Controls;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.Controls;
using Trigger = SELLELIN.valreNo.EditModel.Trigger;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    /// <summary>
    /// Interaction logic for RESTWSClientEndpointControl.xaml
    /// </summary>
    public partial class RESTWSClientEndpointControl : UserControl, ICustomContent, IPaneContent
    {
        private RESTWSClientEndpoint m_endpoint;

        public RESTWSClientEndpointControl()
        {
            InitializeComponent();
        }

        public bool ReadOnly
        {
            get
            {
                // This reports read-only only when both host and port are disabled; the namespace
                // and retry delay fields are not consulted.
                return !host.IsEnabled && !port.IsEnabled;
            }
            set
            {
                host.IsEnabled = !value;
                port.IsEnabled = !value;
                @namespace.IsEnabled = !value;
                retryDelay.IsEnabled = !value;
            }
        }

        public void Load(ConfigObject obj)
        {
            m_endpoint = obj as RESTWSClientEndpoint;
            // Clearing first makes the bindings re-evaluate even when the same endpoint is loaded
            // again, since assigning an equal value raises no change.
            DataContext = null;
            DataContext = m_endpoint;
        }

        public bool Valid(out string message)
        {
            if (string.IsNullOrEmpty(host.Text))
            {
                message = "The host was not specified for your REST Web Service Client endpoint.";
                return false;
            }
            ushort port;
            // ushort.TryParse limits the port to 0 through 65535; for example, 70000 or -1 fails
            // here.
            if (string.IsNullOrEmpty(this.port.Text) || !ushort.TryParse(this.port.Text, out port))
            {
                message = "You must specify a valid port for your REST Web Service Client endpoint.";
                return false;
            }
            int value;
            // Text such as 2.5 fails the parse. A value of -5 parses and is then rejected below,
            // while 0 passes.
            if (!int.TryParse(retryDelay.Text, out value))
            {
                message = "Retry delay must be an integer value.";
                return false;
            }
            if (value < 0)
            {
                message = "Retry delay must be greater than or equal to 0.";
                return false;
            }
            message = "Validation successful.";
            return true;
        }

        /// <summary>
        /// Does nothing; no values are copied into the endpoint at this step.
        /// </summary>
        public void ApplyChanges()
        {
        }

        public ViewPane Host { get; set; }
    }

    public partial class RESTWSTriggerControl : UserControl, ITriggerContent, IPaneContent
    {
        private RESTWSTrigger m_trigger;
        private bool m_readonly;

        public RESTWSTriggerControl()
        {
            InitializeComponent();
        }

        public bool ReadOnly
        {
            get
            {
                return m_readonly;
            }
            set
            {
                // The flag is only stored; no input is disabled here.
                m_readonly = value;
            }
        }
        public void Load(Trigger trigger)
        {
            m_trigger = trigger as RESTWSTrigger;
            DataContext = null;
            DataContext = m_trigger;
        }

        /// <summary>
        /// Accepts every trigger without checking any field.
        /// </summary>
        public bool Valid(out string message)
        {
            message = "Validation successful.";
            return true;
        }

        public void ApplyChanges()
        {
        }

        public ViewPane Host { get; set; }
    }
}
