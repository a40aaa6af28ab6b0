/*
 * Hosts navigation and top-level commands. NavigateTo remembers the current target and listens to
 * its Refresh event, then pushes the target to the title bar, status bar, content area, breadcrumb
 * and overlay container, so a refresh repeats the same navigation. Context help goes first to the
 * innermost displayed element and falls back to the help contents when nothing handles it.
 */
using System;
using SELLELIN.AppliancePluginLibrary;
using SELLELIN.AppliancePluginLibrary.Navigation;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using SELLELIN.AppliancePluginLibrary.Logging;
using SELLELIN.Tools;
using SELLELIN.ApplianceManager.Main.Toolbox;
using SELLELIN.AppliancePluginLibrary.Toolbox;
using ApplianceMgr;

namespace SELLELIN.ApplianceManager.Main
{
    public partial class MainWindow : Window, INavigationHost, IMain
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        #region INavigationHost Members

        public Window GetMainWindow()
        {
            return this;
        }

        #endregion

        #region IMain Members

        void IMain.Exit()
        {
            Close();
        }

        #endregion

        public void Init()
        {
            toolbox.Init();
        }

        /// <summary>
        /// Only this target's Refresh event is subscribed, and the old one is unsubscribed on
        /// change. Navigating to the same target again adds no second handler, and a new target
        /// must be non-null because its event is subscribed.
        /// </summary>
        INavigationTarget m_currentTarget = null;
        public void NavigateTo(INavigationTarget target)
        {
            if (m_currentTarget != target)
            {
                if (m_currentTarget != null)
                    m_currentTarget.Refresh -= OnRefresh;

                m_currentTarget = target;
                m_currentTarget.Refresh += new EventHandler(OnRefresh);
            }

            DoNavigate(target);
        }

        void OnRefresh(object sender, EventArgs e)
        {
            DoNavigate(m_currentTarget);
        }

        void DoNavigate(INavigationTarget target)
        {
            titleBar.Navigate(target);
            statusBar.Navigate(target);
            contentArea.Navigate(target);
            breadcrumb.Navigate(target);
            overlayContainer.Navigate(target);
        }

        public static readonly string SerializationCategory = "Main";

        /// <summary>
        /// Set while help is forwarded, so if the re-raised event reaches this handler again it is
        /// not forwarded a second time.
        /// </summary>
        bool bExecutingHelp = false;
        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!bExecutingHelp)
            {
                bExecutingHelp = true;

                // Walks nested ContentPresenters down to the innermost content. If that content is
                // not a UIElement, target ends up null and nothing is forwarded.
                UIElement target = contentArea.Content as UIElement;
                ContentPresenter cp = contentArea.Content as ContentPresenter;
                while (cp != null)
                {
                    target = cp.Content as UIElement;
                    cp = cp.Content as ContentPresenter;
                }

                if (target != null)
                    target.RaiseEvent(e);

                bExecutingHelp = false;
            }

            // Shows the help contents when the forwarded event was left unhandled.
            if (!e.Handled )
            {
                ServicesContainer.Help.ShowHelpTOC(ServicesContainer.Main.GetMainWindow());
            }
        }

        public string PlatformDataFolder { get; set; }
    }
}
