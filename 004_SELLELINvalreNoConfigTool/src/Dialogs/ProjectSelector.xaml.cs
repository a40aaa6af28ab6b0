/*
 * Lets the user pick a project from a list and, with EDIT permission, create a new one. The caller
 * fills the list with SetProjects. Accepting checks for a selection and OPEN permission, records
 * the result, closes the host pane and raises ChangesAccepted; cancelling records false, closes
 * the pane and raises ChangesCanceled. The three-state result lets host_Closed tell a pane closed
 * in another way from one closed by accept or cancel, and treat the former as a cancel.
 */
using SELLELIN.Tools;
using SELLELIN.valreNo.InterfaceControls;
using SELLELIN.valreNo.EditModel.Security;
using SELLELIN.Controls.ViewPaneLibrary;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace SELLELIN.valreNo.ConfigTool.Dialogs
{
    /// <summary>
    /// Dialog used to Select/create Projects.
    /// </summary>
    public partial class ProjectSelector : UserControl, IPaneContent
    {
        /// <summary>
        /// Null until AcceptChanges succeeds or CancelChanges runs; host_Closed reads it to decide
        /// whether a cancel is still due.
        /// </summary>
        private bool? result = null;
        private ViewPane m_host;
		/// <summary>
		/// Created only by SetProjects; AddProjectToList adds to it, so before SetProjects has run
		/// it is null.
		/// </summary>
		private ObservableCollection<string> projects;

		/// <summary>
		/// Initializes a new instance of the <see cref="ProjectSelector"/> class.
		/// </summary>
		public ProjectSelector()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets the projects to be chosen.
        /// </summary>
        /// <param name="projectNames">The project names available.</param>
        public void SetProjects(IEnumerable<string> projectNames)
        {
			// Each call replaces the list with a new collection bound as ItemsSource, so later
			// additions show without rebinding. SelectedIndex 0 picks the first name; with no
			// names nothing is selected and AcceptChanges reports "No project selected."
			projects = new ObservableCollection<string>();
            foreach (string name in projectNames)
                projects.Add(name);
            Projects.ItemsSource = projects;
            Projects.SelectedIndex = 0;
        }

		/// <summary>
		/// Accepts the changes.
		/// </summary>
		public void AcceptChanges()
        {
            // Both checks return before result is set, so a failed accept leaves the dialog open
            // and result still null.
            if (Projects.SelectedItem == null)
            {
                AppContainer.ShowMessageBox("No project selected.", "No Selection", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            else if (!AppContainer.CheckPermission(Projects.SelectedItem as string, ProjectPermission.OPEN))
            {
                AppContainer.ShowMessageBox("You do not have access to this project. Contact your administrator about getting privileges for viewing this project.", "Not Accessable", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                return;
            }
            // Set before the host is closed so that host_Closed, if it runs for this close, finds
            // a value and does not also cancel.
            result = true;
            if (m_host != null)
                m_host.Close();

            RaiseEvent(new RoutedEventArgs(ChangesAcceptedEvent, this));
        }

		/// <summary>
		/// Cancels the changes.
		/// </summary>
		public void CancelChanges()
        {
            // Set first for the same reason: a Closed event raised by the Close call below finds a
            // value and does not call CancelChanges again.
            result = false;
            if (m_host != null)
                m_host.Close();
            RaiseEvent(new RoutedEventArgs(ChangesCanceledEvent, this));
        }

        /// <summary>
        /// Gets or sets the <see cref="ViewPane"/> that wraps this content.
        /// </summary>
        /// <value>
        /// The host container.
        /// </value>
        public ViewPane Host
        {
            get { return m_host; }
            set
            {
                // Unhooks the old host and hooks the new one, so only the current host's closing
                // can trigger a cancel; assigning the same host again is skipped, so the handler
                // is not attached twice.
                if (m_host != value)
                {
                    if (m_host != null)
                        m_host.Closed -= host_Closed;
                    m_host = value;
                    if (value != null)
                        value.Closed += host_Closed;
                }
            }
        }

        private void host_Closed(object sender, RoutedEventArgs e)
        {
            // A pane closed without accept or cancel counts as a cancel, so listeners always get
            // exactly one of the two events.
            if (!result.HasValue)
                CancelChanges();
        }

        /// <summary>
        /// Occurs when changes are accepted.
        /// </summary>
        public event System.Windows.RoutedEventHandler ChangesAccepted 
        {
            add { this.AddHandler(ProjectSelector.ChangesAcceptedEvent, value); }
            remove { this.RemoveHandler(ProjectSelector.ChangesAcceptedEvent, value); }
        }

        /// <summary>
        /// Bubbling lets ancestor elements of the selector handle the event.
        /// </summary>
        public static readonly RoutedEvent ChangesAcceptedEvent = EventManager.RegisterRoutedEvent("ChangesAccepted", System.Windows.RoutingStrategy.Bubble, typeof(System.Windows.RoutedEventHandler), typeof(ProjectSelector));

        /// <summary>
        /// Occurs when changes are canceled.
        /// </summary>
        public event System.Windows.RoutedEventHandler ChangesCanceled
        {
            add { this.AddHandler(ProjectSelector.ChangesCanceledEvent, value); }
            remove { this.RemoveHandler(ProjectSelector.ChangesCanceledEvent, value); }
        }

        public static readonly RoutedEvent ChangesCanceledEvent = EventManager.RegisterRoutedEvent("ChangesCanceled", System.Windows.RoutingStrategy.Bubble, typeof(System.Windows.RoutedEventHandler), typeof(ProjectSelector));

        /// <summary>
        /// Gets the selected project.
        /// </summary>
        /// <value>
        /// The selected project name.
        /// </value>
        public string SelectedProject
        {
            get { return Projects.SelectedItem as string; }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // ToolTipService.SetShowOnDisabled is needed because WPF shows no tooltip on a
            // disabled control by default.
            if (!AppContainer.CurAppliance.UserPermissions.CheckPermission(AppContainer.CurAppliance.Username, Permission.EDIT.Name))
            {
                New.IsEnabled = false;
                New.ToolTip = "Current user does not have permission to create projects.";
                ToolTipService.SetShowOnDisabled(New, true);
            }
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            AcceptChanges();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            CancelChanges();
        }

        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Return goes through the same checks as the Edit button; the key is marked
                // handled even when those checks fail.
                case System.Windows.Input.Key.Return:
                    AcceptChanges();
                    e.Handled = true;
                    break;
                case System.Windows.Input.Key.Escape:
                    CancelChanges();
                    e.Handled = true;
                    break;
                default:
                    base.OnKeyDown(e);
                    break;
            }
        }

        private void Projects_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Walks up the visual tree from the clicked element, so a double-click on empty list
            // space or a scrollbar finds no ListBoxItem and accepts nothing.
            ListBoxItem lbi = VisualUtility.FindVisualParent<ListBoxItem>(e.OriginalSource as DependencyObject);
            if (lbi != null)
                AcceptChanges();
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            // AddProjectToList is passed as the callback that receives the outcome of creating the
            // project.
            AppContainer.configWindow.CreateNewProject(AddProjectToList, true);
        }

        private void AddProjectToList(bool success, SELLELIN.valreNo.EditModel.Project proj)
        {
            // The new name is added at the end of the list; the current selection is left as it
            // is.
            if (success)
                projects.Add(proj.Name);
        }
    }
}
