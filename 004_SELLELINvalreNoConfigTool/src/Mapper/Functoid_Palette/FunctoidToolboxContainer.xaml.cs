/*
 * Hosts a FunctoidToolboxVM in a pane. The constructor builds the view model for the given config
 * with the appliance's edit handler and this control's dispatcher, connects its notify and query
 * behaviours to message-box services, and shows it as the Container's content.
 */
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.Tools;
using SELLELIN.Tools.Services;
using SELLELIN.valreNo.ConfigTool.Content;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using SELLELIN.valreNo.EditModel;
using System.Windows;
using System.Windows.Controls;

namespace SELLELIN.valreNo.ConfigTool.Mapper.Functoid_Palette
{

    public partial class FunctoidToolboxContainer : ConfigToolContent, IPaneContent
    {
        private FunctoidToolboxVM m_toolbox;
        private ViewPane m_host;

        public FunctoidToolboxContainer(UIConfig config)
        {
            InitializeComponent();

            m_toolbox = new FunctoidToolboxVM(config, AppContainer.CurAppliance.EditHandler, Dispatcher);
            m_toolbox.NotifyBehavior.Notify += MessageBoxQueryService.NotifyService;
            m_toolbox.QueryBehavior.QueryService = MessageBoxQueryService.GetService();

            Container.Content = m_toolbox;
        }

        #region IPaneContent

        /// <summary>
        /// Assigning a new host moves the Closed handler to that pane, so only the current host
        /// closing disposes the view model.
        /// </summary>
        public ViewPane Host
        {
            get { return m_host; }
            set
            {
                // First, remove old handlers
                if (m_host != null)
                    m_host.Closed -= OnHostClosed;

                // Set new handlers
                m_host = value;
                if (m_host != null)
                    m_host.Closed += OnHostClosed;
            }
        }

        private void OnHostClosed(object sender, RoutedEventArgs e)
        {
            m_toolbox.Dispose();
        }

        #endregion IPaneContent
    }
}
