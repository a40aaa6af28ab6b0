using SELLELIN.Tools;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.EditCommands;
using UserControl = System.Windows.Controls.UserControl;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    /// <summary>
    /// Represents a user control that allows the user to specify the properties of a WS trigger.
    /// </summary>
    public partial class WSTriggerControl : UserControl, ITriggerContent
    {
        /// <summary>
        /// The trigger to display.
        /// </summary>
        private WSTrigger m_trigger;

        /// <summary>
        /// Initializes a new instance of the <see cref="WSTriggerControl"/> class.
        /// </summary>
        public WSTriggerControl()
        {
            InitializeComponent();
        }

        #region ITriggerContent Members

        /// <summary>
        /// Gets or sets a value that indicates whether or not the displayed object may be edited.  A value of true indicates that the 
        /// displayed object may be edited; a value of false indicates that the object is read-only.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                return this.m_readonly;
            }
            set
            {
                // Only stored; this control has no editable fields to enable or disable.
                this.m_readonly = value;
            }
        }
        private bool m_readonly;

        /// <summary>
        /// Loads the specified Trigger object to display.
        /// </summary>
        /// <param name="trigger">The trigger to load.</param>
        public void Load(Trigger trigger)
        {
            this.m_trigger = trigger as WSTrigger;
            this.DataContext = null;
            // Clearing the DataContext first forces a rebind even when the same trigger is loaded
            // again.
            this.DataContext = this.m_trigger;
        }

        /// <summary>
        /// Validates the values on this control and subcontrols.
        /// </summary>
        /// <param name="message">The message, which indicates the nature of the failure if the method fails.</param>
        /// <returns>Always true; this trigger has no values that need validation.</returns>
        public bool Valid(out string message)
        {
            // Always valid, because the trigger exposes nothing on this control to check.
            message = "Validation successful.";
            return true;
        }

        /// <summary>
        /// Applies any changes to the currently displayed trigger. 
        /// </summary>
        public void ApplyChanges()
        {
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
