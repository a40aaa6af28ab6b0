/*
 * Code-behind for an appliance view that follows its view model through DataContext changes. While
 * a view model is attached, its reconnecting event starts a progress storyboard that lasts for the
 * reconnect delay. Context help is routed to the nested status or no-status control once the
 * appliance is loaded. Otherwise the help table of contents opens on the main window.
 */
using SELLELIN.ApplianceManager.ApplianceNamespace.ApplianceControls;
using SELLELIN.AppliancePluginLibrary;
using SELLELIN.Tools;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace SELLELIN.ApplianceManager.ApplianceNamespace
{
    /// <summary>
    /// Interaction logic for ApplianceView.xaml
    /// </summary>
    public partial class ApplianceView
    {
        public ApplianceView()
        {
            InitializeComponent();

            DataContextChanged += ApplianceView_DataContextChanged;
        }

        /// <summary>
        /// The handler is removed from the old view model before it is added to the new one, so a
        /// replaced view model no longer starts this view's animation. Non-ApplianceViewModel
        /// values on either side are ignored.
        /// </summary>
        void ApplianceView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is ApplianceViewModel)
            {
                (e.OldValue as ApplianceViewModel).StartedReconnecting -= OnStartedReconnecting;
            }
            if (e.NewValue is ApplianceViewModel)
            {
                (e.NewValue as ApplianceViewModel).StartedReconnecting += OnStartedReconnecting;
            }
        }

        void OnStartedReconnecting(object sender, ReconnectingEventArgs e)
        {
            Storyboard story = FindResource("ReconnectStoryboard") as Storyboard;
            // The first child animation takes the reconnect delay as its duration, so a 5-second
            // delay makes the progress run for 5 seconds before it completes.
            story.Children[0].Duration = e.ReconnectDelay;
            story.Begin(this.reconnectProgress);
        }

        public ApplianceViewModel ViewModel
        {
            get { return DataContext as ApplianceViewModel; }
        }

        /// <summary>
        /// Same re-entrancy guard as in the status control: re-raising the help event on a child
        /// can reach this handler again.
        /// </summary>
        private bool bExecutingHelp = false;
        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!bExecutingHelp)
            {
                bExecutingHelp = true;
                System.Windows.Controls.UserControl content = null;
                // A child control is only searched for in the Loaded state. The status control is
                // preferred, and the no-status control is the fallback.
                if (ViewModel.ViewState == ApplianceViewState.Loaded)
                {
                    content = VisualUtility.FindVisualChild<ApplianceStatusControl>(this);
                    if (content == null)
                        content = VisualUtility.FindVisualChild<ApplianceNoStatusControl>(this);
                }
                if (content != null)
                {
                    // The event is re-raised on the found control, which can pass it further down,
                    // as ApplianceStatusControl.ContextHelp_Executed does with its selected tab.
                    content.RaiseEvent(e);
                }
                else
                {
                    ServicesContainer.Help.ShowHelpTOC(ServicesContainer.Main.GetMainWindow());
                }
                bExecutingHelp = false;
            }
        }
    }
}
