/*
 * Wizard page that lists the open project's maps so the user can pick one for the data format
 * wizard. SetWizard fills the list. A Use click or a double-click on the list calls Continue,
 * which copies the chosen name into the wizard's MapName and finishes the wizard. With no entry
 * selected, nothing happens and the wizard keeps running.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using SELLELIN.valreNo.EditModel;

namespace SELLELIN.valreNo.ConfigTool
{
    /// <summary>
    /// Interaction logic for DataFormat_ExistingMaps.xaml
    /// </summary>
    public partial class DataFormat_ExistingMaps : Page, IWizardPage
    {
        public const string TITLE = "Existing Data Maps";

        #region Data members
        private DataFormatWizard m_parent;
        #endregion

        public DataFormat_ExistingMaps()
        {
            InitializeComponent();

            Title = TITLE;
        }

        /// <summary>
        /// Only a DataFormatWizard can host this page because Continue writes MapName. Any other
        /// wizard, or null, raises an exception before the list is touched.
        /// </summary>
        public void SetWizard(TaskWizard parent)
        {
            m_parent = parent as DataFormatWizard;

            if (m_parent == null)
                throw new NullReferenceException("Parent wizard is not a data format wizard!");

            // The maps of the open project, by the name the message path editor takes. This page
            // is shown again on each View, so the list is rebuilt.
            Maps.Items.Clear();
            foreach (Map map in AppContainer.Project.Maps)
                Maps.Items.Add(new ListBoxItem { Content = map.Name });
        }

        public string GetTitle()
        {
            return TITLE;
        }

        #region Event handlers
        private void Use_Click(object sender, RoutedEventArgs e)
        {
            Continue();
        }

        private void Close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_parent.Stop();
        }

        private void Back_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_parent.Navigator.GoBack();
        }

        private void Maps_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Continue();
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Returns false and leaves the wizard open when nothing is selected. With a selection,
        /// MapName is assigned before Finished runs, so whatever Finished triggers already sees the
        /// chosen name.
        /// </summary>
        private bool Continue()
        {
            if (Maps.SelectedItem != null)
            {
                m_parent.MapName = (Maps.SelectedItem as ListBoxItem).Content.ToString();

                m_parent.Finished();

                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion
    }
}
