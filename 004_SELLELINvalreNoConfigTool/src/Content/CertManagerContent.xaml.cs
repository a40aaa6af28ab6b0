using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.HelpInterface;
using SELLELIN.valreNo.EditModel;

namespace SELLELIN.valreNo.ConfigTool.Content
{
    /// <summary>
    /// The certificate manager pane: the appliance's user certificates and certificate store,
    /// shown from the shared CertManagerVM, which reports back through busy and UpdateCertTypes.
    /// </summary>
    public partial class CertManagerContent : UserControl, IPaneContent
    {
        private ViewPane m_host;

        public CertManagerContent()
        {
            InitializeComponent();
            CertManagerVM vm = CertManagerVM.GetInstance();
            vm.certManagerView = this;
            DataContext = vm;
        }

        public ViewPane Host
        {
            get { return m_host; }
            set
            {
                m_host = value;
                if (m_host != null)
                    m_host.Closed += Host_Closed;
            }
        }

        private void Host_Closed(object sender, RoutedEventArgs e)
        {
            m_host.Closed -= Host_Closed;
            CertManagerVM vm = DataContext as CertManagerVM;
            if (vm != null && vm.certManagerView == this)
                vm.certManagerView = null;
        }

        /// <summary>
        /// The view model's lists changed: rebinds them.
        /// </summary>
        public void UpdateCertTypes()
        {
            object vm = DataContext;
            DataContext = null;
            DataContext = vm;
        }

        /// <summary>
        /// Shows the tab of the given kind of certificate.
        /// </summary>
        public void SelectCertType(Cert.CertType certType)
        {
            certTypes.SelectedItem = (certType == Cert.CertType.Store) ? storeTab : userTab;
        }

        private void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Help.ShowContextHelp(AppContainer.configWindow, ContextIDs.Certificate_Manager);
        }
    }
}
