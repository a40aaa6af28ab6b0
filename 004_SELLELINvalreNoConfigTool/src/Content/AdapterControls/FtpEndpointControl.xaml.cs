/*
 * Binds an FtpEndpoint to a form with a directory field and a file prefix field. Valid requires
 * both to be non-empty, and ReadOnly enables or disables the two fields together.
 */
using System;
using System.Windows.Controls;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    /// <summary>
    /// Interaction logic for FtpEndpointControl.xaml
    /// </summary>
    public partial class FtpEndpointControl : UserControl, ICustomContent
    {
        FtpEndpoint m_endpoint;

        public FtpEndpointControl()
        {
            InitializeComponent();
        }

        #region public bool ReadOnly

        public bool ReadOnly
        {
            get
            {
                // Read-only state is not stored separately; it is read back from the directory
                // field's enabled flag.
                return !dir.IsEnabled;
            }
            set
            {
                dir.IsEnabled = (!value);
                prefix.IsEnabled = (!value);
            }
        }
        #endregion
        #region public void Load(ConfigObject obj)

        public void Load(ConfigObject obj)
        {
            m_endpoint = obj as FtpEndpoint;
            // Clearing DataContext first forces the bindings to refresh, even when the same
            // endpoint is loaded again; an object that is not an FtpEndpoint binds null.
            this.DataContext = null;
            this.DataContext = m_endpoint;
        }

        #endregion
        #region public bool Valid(out string message)

        public bool Valid(out string message)
        {
            // Checks the text in the boxes, not the bound endpoint, and reports only the first
            // empty field.
            if (String.IsNullOrEmpty(dir.Text))
            {
                message = "The destination directory must be specified.";
                return false;
            }

            if (String.IsNullOrEmpty(prefix.Text))
            {
                message = "The file prefix must be specified.";
                return false;
            }

            message = "Validation successful.";
            return true;
        }
        #endregion
        #region public void ApplyChanges()

        public void ApplyChanges()
        {
        }
        #endregion

        public ViewPane Host { get; set; }
    }
}
