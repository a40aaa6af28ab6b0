/*
 * Edits the URL suffix, request method and default data of a REST client endpoint. Load binds the
 * fields to the endpoint, ReadOnly switches all three together and reads its state back from the
 * suffix field, and Valid accepts any input.
 */
using System.Windows.Controls;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    /// <summary>
    /// Interaction logic for RESTClientEndpointControl.xaml: the URL suffix, request method and
    /// default data of a REST client endpoint, bound to the endpoint.
    /// </summary>
    public partial class RESTClientEndpointControl : UserControl, ICustomContent, IPaneContent
    {
        /// <summary>
        /// Null when Load receives anything other than a RESTClientEndpoint.
        /// </summary>
        private RESTClientEndpoint m_endpoint = null;

        public RESTClientEndpointControl()
        {
            InitializeComponent();
        }

        public bool ReadOnly
        {
            get
            {
                return !this.urlSuffix.IsEnabled;
            }
            set
            {
                this.urlSuffix.IsEnabled = !value;
                this.method.IsEnabled = !value;
                this.defaultData.IsEnabled = !value;
            }
        }

        public void Load(ConfigObject obj)
        {
            m_endpoint = obj as RESTClientEndpoint;
            // Cleared first so that loading the same endpoint again still refreshes the bindings.
            this.DataContext = null;
            this.DataContext = m_endpoint;
        }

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
