using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using System.Windows;
using System.Windows.Controls;
using UserControl = System.Windows.Controls.UserControl;
using Uri = System.Uri;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    /// <summary>
    /// Represents a user control that allows the user to specify the properties of a WS Client endpoint.
    /// </summary>
    public partial class WSClientEndpointControl : UserControl, ICustomContent
    {
		/// <summary>
		/// The endpoint to display.
		/// </summary>
		private WSClientEndpoint m_endpoint;


		/// <summary>
		/// Initializes a new instance of the <see cref="WSClientEndpointControl"/> class.
		/// </summary>
		public WSClientEndpointControl()
        {
            InitializeComponent();
        }


		#region ICustomContent Members

		/// <summary>
		/// Gets or sets a value that indicates whether or not the displayed object may be edited.  A value of true indicates that the 
		/// displayed object may be edited; a value of false indicates that the object is read-only.
		/// </summary>
		public bool ReadOnly
		{
			get
			{
				// Read-only only when both host and port are disabled; the setter also sets the
				// other fields.
				return !this.host.IsEnabled && !this.port.IsEnabled;
			}
			set
			{
                this.host.IsEnabled = !value;
                this.port.IsEnabled = !value;
                this.@namespace.IsEnabled = !value;
                this.authenticated.IsEnabled = !value;
                this.retryDelay.IsEnabled = !value;
                // User name and password follow the Authenticated box while editable. Setting
                // IsEnabled replaces that binding, so it is put back when leaving read-only.
                this.username.IsEnabled = !value;
                this.password.IsEnabled = !value;
                if (!value)
                {
                    this.username.SetBinding(UIElement.IsEnabledProperty, new System.Windows.Data.Binding("IsChecked") { Source = this.authenticated });
                    this.password.SetBinding(UIElement.IsEnabledProperty, new System.Windows.Data.Binding("IsChecked") { Source = this.authenticated });
                }
			}
		}

		/// <summary>
		/// Loads the specified endpoint to display.
		/// </summary>
		/// <param name="obj">The endpoint to load.</param>
		public void Load(ConfigObject obj)
		{
			this.m_endpoint = obj as WSClientEndpoint;
			this.DataContext = null;
            // PasswordBox.Password cannot be bound, so it is copied by hand here and written back
            // in ApplyChanges.
            this.password.Password = this.m_endpoint.Password;
			this.DataContext = this.m_endpoint;
		}

		/// <summary>
		/// Validates the values on this control and subcontrols.
		/// </summary>
		/// <param name="message">The message, which indicates the nature of the failure if the method fails.</param>
		/// <returns>true, if validation is successful; otherwise false.  When this method returns false, the message
		/// indicates the specifics of the error.</returns>
		public bool Valid(out string message)
		{
            if (string.IsNullOrEmpty(this.host.Text))
            {
                message = "The host was not specified for your Web Service Client endpoint.";
                return false;
            }
            ushort port;
            // A valid port must parse as ushort, 0 to 65535; for example "70000" or "-1" is
            // rejected.
            if (string.IsNullOrEmpty(this.port.Text) || !ushort.TryParse(this.port.Text, out port))
            {
                message = "You must specify a valid port for your Web Service Client endpoint.";
                return false;
            }
            int retryDelay;
            // Retry delay checks the raw text, so an empty box fails as not an integer; 0 is
            // accepted.
            if (!int.TryParse(this.retryDelay.Text, out retryDelay))
            {
                message = "Retry delay must be an integer value.";
                return false;
            }
            if (retryDelay < 0)
            {
                message = "Retry delay must be greater than or equal to 0.";
                return false;
            }

			message = "Validation successful.";
			return true;
		}

		/// <summary>
		/// Applies any changes to the currently displayed endpoint object. 
		/// </summary>
		public void ApplyChanges()
		{
            // Only the password is written here; the other fields reach the endpoint through their
            // bindings.
            this.m_endpoint.Password = password.Password;
		}

		#endregion


		#region IPaneContent Members

		/// <summary>
		/// Gets or sets the View Pane in which the user control belongs.
		/// </summary>
		public ViewPane Host
		{
			get;
			set;
		}

		#endregion
	}
}
