/*
 * Base for step-by-step wizards hosted in a frame inside a wizard pane. Start opens the pane when
 * in tutorial mode and raises Started. Pages are shown through Next, which hands each IWizardPage
 * its wizard before navigating, and the pane title follows the current page. Stop and Finished
 * both clear the running flag, raise Aborted or Completed, and close the pane in tutorial mode.
 * Closing the pane from outside counts as Stop.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

using ViewPaneLibrary = SELLELIN.Controls.ViewPaneLibrary;

namespace SELLELIN.valreNo.ConfigTool
{
    /// <summary>
    /// This class provides the framework for walking the user through a task.
    /// </summary>
    public abstract class TaskWizard
    {
        #region Events
        public event EventHandler Started;
        public event EventHandler Completed;
        public event EventHandler Aborted;
        #endregion

        #region Data members
        protected ViewPaneLibrary.ViewPane m_wizardPane;
        protected Frame m_frame;
        protected Page m_start;
        protected Page m_cur;
        protected double m_yPos;
        private bool m_run = false, m_tutorial = true;
        #endregion

        #region Properties
        public bool Tutorial
        {
            get { return m_tutorial; }
            set { m_tutorial = value; }
        }

        /// <summary>
        /// Setting Running calls Start or Stop only when the value actually changes, so assigning
        /// the current value does nothing.
        /// </summary>
        public bool Running
        {
            get { return m_run; }
            set
            {
                if (value != m_run)
                {
                    if (value)
                        Start();
                    else
                        Stop();
                }
            }
        }

        public double YOffset
        {
            get { return m_yPos; }
            set { m_yPos = value; }
        }
        #endregion

        #region Public methods
        public virtual void Start()
        {
            if (m_tutorial)
            {
                m_frame = new Frame();
                m_frame.Navigated += new NavigatedEventHandler(m_frame_Navigated);
                m_frame.NavigationUIVisibility = NavigationUIVisibility.Visible;
                // The frame keeps its own journal, and the pages' Back handlers walk it through
                // Navigator.GoBack.
                m_frame.JournalOwnership = JournalOwnership.OwnsJournal;
                // m_yPos, set through YOffset, has to be assigned before Start to affect where the
                // pane opens.
                m_wizardPane = AppContainer.layout.OpenWizardPane(m_frame, m_yPos);
                m_wizardPane.Closing += new ViewPaneLibrary.RoutedClosingEventHandler(m_wizardPane_Closing);
            }
            else
            {
                m_wizardPane = null;
                m_frame = null;
            }

            m_run = true;

            if (Started != null)
                Started(this, new EventArgs());
        }

        /// <summary>
        /// The title comes from IWizardPage.GetTitle; any other content leaves the title empty.
        /// </summary>
        private void m_frame_Navigated(object sender, NavigationEventArgs e)
        {
            IWizardPage p = m_frame.Content as IWizardPage;

            if (p != null)
                m_wizardPane.Title = p.GetTitle();
            else
                m_wizardPane.Title = "";
        }

        public virtual void Next(Page nextPage)
        {
            IWizardPage p = nextPage as IWizardPage;

            // SetWizard runs before navigation, so a page can read wizard state and open its own
            // panes before it is shown.
            if (p != null)
                p.SetWizard(this);

            m_frame.Navigate(nextPage);
            m_cur = nextPage;
        }

        public ViewPaneLibrary.ViewPane DisplayPane
        {
            get { return m_wizardPane; }
        }

        public Frame Navigator
        {
            get { return m_frame; }
        }

        public virtual void Stop()
        {
            m_run = false;

            if (Aborted != null)
                Aborted(this, new EventArgs());

            if (Tutorial)
            {
                // Closing is unhooked before the pane is closed, so closing the pane does not call
                // Stop a second time and raise Aborted twice.
                m_wizardPane.Closing -= m_wizardPane_Closing;
                Layout.PaneManager.ClosePane(m_wizardPane);
            }
        }

        public virtual void Finished()
        {
            m_run = false;

            if (Completed != null)
                Completed(this, new EventArgs());

            if (Tutorial)
            {
                m_wizardPane.Closing -= m_wizardPane_Closing;
                Layout.PaneManager.ClosePane(m_wizardPane);
            }
        }
        #endregion

        #region Event handlers

        private void m_wizardPane_Closing(object sender, RoutedEventArgs e)
        {
            Stop();
        }
        #endregion
    }
}
