/*
 * Wizard page that gathers both data endpoints before a new map can be built. Each button starts
 * the source or destination sub-wizard of the data format wizard and shifts that sub-wizard's pane
 * left by the parent pane's width. When a sub-wizard completes, its button is disabled, and once
 * both buttons are disabled the page moves on to DataFormat_NewMap. The Completed subscriptions
 * are removed again when the parent wizard is aborted or completed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SELLELIN.valreNo.ConfigTool
{
    /// <summary>
    /// Interaction logic for DataFormat_GetAdapters.xaml
    /// </summary>
    public partial class DataFormat_GetAdapters : Page, IWizardPage
    {
        public const string TITLE = "Get Data Source";

        #region Data members
        private DataFormatWizard m_parent;
        #endregion

        public DataFormat_GetAdapters()
        {
            InitializeComponent();

            Title = TITLE;
        }

        public void SetWizard(TaskWizard parent)
        {
            m_parent = parent as DataFormatWizard;

            m_parent.Aborted += new EventHandler(m_parent_Done);
            m_parent.Completed += new EventHandler(m_parent_Done);

            // A sub-wizard already marked Complete from an earlier pass starts with its button
            // disabled, so only the missing endpoint has to be gathered.
            GetSource.IsEnabled = !m_parent.SourceWizard.Complete;
            GetDestination.IsEnabled = !m_parent.DestinationWizard.Complete;
        }

        public string GetTitle()
        {
            return TITLE;
        }

        #region Event handlers
        /// <summary>
        /// Running sub-wizards are stopped first; in tutorial mode each Stop also closes that
        /// sub-wizard's own pane.
        /// </summary>
        private void Close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (m_parent.SourceWizard.Running)
            {
                m_parent.SourceWizard.Stop();
            }

            if (m_parent.DestinationWizard.Running)
            {
                m_parent.DestinationWizard.Stop();
            }

            m_parent.Stop();
        }

        private void GetSource_Click(object sender, RoutedEventArgs e)
        {
            // Removing the handler before adding it keeps a single subscription when the button is
            // clicked again, so the handler runs once per completion.
            m_parent.SourceWizard.Completed -= SourceWizard_Completed;
            m_parent.SourceWizard.Completed += new EventHandler(SourceWizard_Completed);
            m_parent.SourceWizard.Start();

            // Move the pane off-screen
            m_parent.SourceWizard.DisplayPane.XOffset = m_parent.SourceWizard.DisplayPane.XOffset - m_parent.DisplayPane.Width;
        }

        private void SourceWizard_Completed(object sender, EventArgs e)
        {
            GetSource.IsEnabled = false;

            // Example: the source finishes while the destination button is still enabled, so
            // nothing happens yet. When the destination finishes, both buttons are disabled and
            // DestinationWizard_Completed moves on.
            if (!GetDestination.IsEnabled)
            {
                m_parent.Next(new DataFormat_NewMap());
            }
        }

        private void GetDestination_Click(object sender, RoutedEventArgs e)
        {
            m_parent.DestinationWizard.Completed -= DestinationWizard_Completed;
            m_parent.DestinationWizard.Completed += new EventHandler(DestinationWizard_Completed);
            m_parent.DestinationWizard.Start();

            // Move the pane off-screen
            m_parent.DestinationWizard.DisplayPane.XOffset = m_parent.DestinationWizard.DisplayPane.XOffset - m_parent.DisplayPane.Width;
        }

        private void DestinationWizard_Completed(object sender, EventArgs e)
        {
            GetDestination.IsEnabled = false;

            if (!GetSource.IsEnabled)
            {
                m_parent.Next(new DataFormat_NewMap());
            }
        }

        private void Back_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_parent.Navigator.GoBack();
        }

        private void m_parent_Done(object sender, EventArgs e)
        {
            m_parent.SourceWizard.Completed -= SourceWizard_Completed;
            m_parent.DestinationWizard.Completed -= DestinationWizard_Completed;
        }
        #endregion
    }
}
