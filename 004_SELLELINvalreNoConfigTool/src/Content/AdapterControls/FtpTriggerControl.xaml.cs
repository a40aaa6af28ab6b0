/*
 * Binds an FtpTrigger to a form with source directory, file prefix and poll delay fields. Valid
 * checks the three fields in that order, and ReadOnly switches all three between editable and
 * read-only together.
 */
using System;
using System.Windows.Controls;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    /// <summary>
    /// Interaction logic for FtpTriggerControl.xaml
    /// </summary>
    public partial class FtpTriggerControl : UserControl, ITriggerContent
    {
        FtpTrigger m_trigger;

        public FtpTriggerControl()
        {
            InitializeComponent();
        }

        #region public bool ReadOnly

        public bool ReadOnly
        {
            get
            {
                // Read-only state is read back from the directory field's enabled flag instead of
                // being stored.
                return !dir.IsEnabled;
            }
            set
            {
                dir.IsEnabled = (!value);
                prefix.IsEnabled = (!value);
                pollDelay.IsEnabled = (!value);
            }
        }
        #endregion
        #region public void Load(Trigger trigger)

        public void Load(Trigger trigger)
        {
            m_trigger = trigger as FtpTrigger;
            // Clearing DataContext first forces the bindings to refresh; an object that is not an
            // FtpTrigger binds null.
            this.DataContext = null;
            this.DataContext = m_trigger;
        }

        #endregion
        #region public bool Valid(out string message)

        public bool Valid(out string message)
        {
            if (String.IsNullOrEmpty(dir.Text))
            {
                message = "The source directory must be specified.";
                return false;
            }

            if (String.IsNullOrEmpty(prefix.Text))
            {
                message = "The file prefix must be specified.";
                return false;
            }

            uint value;
            // The poll delay must parse as an unsigned 32-bit integer. Empty text, "-5" and values
            // above 4294967295 fail, while "30" passes.
            if (!uint.TryParse(pollDelay.Text, out value))
            {
                message = "The poll frequency must be a valid number.";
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
