/*
 * Entry page of the data format wizard, offering to view existing maps or create a new one. View
 * always shows the same DataFormat_ExistingMaps instance, which rebuilds its list each time it is
 * shown. Create does nothing once the project's map limit is reached. Otherwise it goes to adapter
 * gathering, or straight to the map editor when both adapters are already complete.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SELLELIN.valreNo.ConfigTool
{
    /// <summary>
    /// Interaction logic for DataFormat_GetMap.xaml
    /// </summary>
    public partial class DataFormat_GetMap : Page, IWizardPage
    {
        public const string TITLE = "Get Data Map";

        #region Data members
        private DataFormatWizard m_parent;
        private DataFormat_ExistingMaps viewPage = new DataFormat_ExistingMaps();
        #endregion

        public DataFormat_GetMap()
        {
            InitializeComponent();

            Title = TITLE;
        }

        public void SetWizard(TaskWizard parent)
        {
            m_parent = parent as DataFormatWizard;
        }

        public string GetTitle()
        {
            return TITLE;
        }

        #region Event handlers
        private void View_Click(object sender, RoutedEventArgs e)
        {
            m_parent.Next(viewPage);
        }

        private void Create_Click(object sender, RoutedEventArgs e)
        {
            if (AppContainer.MaxMapLimitReached())
                return;

            // If either endpoint is missing, the user goes to DataFormat_GetAdapters, which leaves
            // only the incomplete endpoint's button enabled.
            if (!m_parent.SourceWizard.Complete || 
                !m_parent.DestinationWizard.Complete)
            {
                m_parent.Next(new DataFormat_GetAdapters());
            }
            else
            {
                m_parent.Next(new DataFormat_NewMap());
            }
        }

        private void Close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_parent.Stop();
        }
        #endregion
    }
}
