/*
 * A button that shows while an appliance reports NeedsAttention. The appliance can be given to the
 * constructor or set later through Appliance; setting it unhooks any old appliance, watches the
 * new one's NeedsAttention and State, and applies the current flag at once. Loaded wires up and
 * syncs again, and Unloaded unhooks. A State change is applied on the UI thread and enables the
 * control only while the appliance is Loaded. Clicking the button shows the system log and sends a
 * clear-event command.
 */
using SELLELIN.AppliancePluginLibrary.AdminComponents.Commands;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.AppliancePluginLibrary.StatusComponents.LogViewer.LogInstances;
using SELLELIN.Tools;
using System.Windows;
using System.Windows.Controls;
using MvvmPearls.Threading;
using MvvmPearls.Utilities;
using SELLELIN.valreNo.CommBase;
using MvvmPearls;

namespace SELLELIN.AppliancePluginLibrary.StatusComponents.NeedsAttention
{
    /// <summary>
    /// Interaction logic for NeedsAttentionWidget.xaml
    /// </summary>
    public partial class NeedsAttentionWidget : UserControl
    {
        private IAppliance m_appliance;
        /// <summary>
        /// Created by WireAppliance and set back to null by UnwireAppliance.
        /// </summary>
        private PropertyObserver<IAppliance> m_obs;

        public NeedsAttentionWidget()
        {
            InitializeComponent();
            Init();
        }

        public NeedsAttentionWidget(IAppliance appliance)
        {
            InitializeComponent();
            Appliance = appliance;
            Init();
        }

        private void Init()
        {
            Loaded += NeedsAttentionWidget_Loaded;
            Unloaded += NeedsAttentionWidget_Unloaded;
        }

        /// <summary>
        /// Syncs the visibility again on load, because the visual parent whose margin is adjusted
        /// can only be found once the control is in a visual tree.
        /// </summary>
        private void NeedsAttentionWidget_Loaded(object sender, RoutedEventArgs e)
        {
            if (Appliance != null)
            {
                WireAppliance();
                OnNeedsAttentionChanged(Appliance);
            }
        }

        private void NeedsAttentionWidget_Unloaded(object sender, RoutedEventArgs e)
        {
            if (Appliance != null)
            {
                UnwireAppliance();
            }
        }

        private void WireAppliance()
        {
            m_obs = new PropertyObserver<IAppliance>(m_appliance);
            m_obs.RegisterHandler(a => a.NeedsAttention, OnNeedsAttentionChanged);
            m_obs.RegisterHandler(a => a.State, OnApplianceStateChanged);
        }

        /// <summary>
        /// Does nothing when nothing is wired.
        /// </summary>
        private void UnwireAppliance()
        {
            if (m_obs != null)
            {
                m_obs.UnregisterHandler(a => a.NeedsAttention);
                m_obs = null;
            }
        }

        /// <summary>
        /// When the flag is set, the nearest ContentControl ancestor gets a 4-unit margin and the
        /// button is shown; otherwise the margin is 0 and the button is collapsed. The margin is
        /// skipped when no such ancestor is found.
        /// </summary>
        private void OnNeedsAttentionChanged(IAppliance appliance)
        {
            var parent = VisualUtility.FindVisualParent<ContentControl>(this);
            if (appliance.NeedsAttention)
            {
                if (parent != null)
                {
                    parent.Margin = new Thickness(4);
                }
                this.needsAttentionBtn.Visibility = Visibility.Visible;
            }
            else
            {
                if (parent != null)
                {
                    parent.Margin = new Thickness(0);
                }
                this.needsAttentionBtn.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Marshals to the UI thread before setting IsEnabled, which only that thread may change.
        /// </summary>
        private void OnApplianceStateChanged(IAppliance appliance)
        {
            Execute.OnUIThread(() =>
            {
                IsEnabled = appliance.State == ApplianceState.Loaded;
            });
        }

        /// <summary>
        /// The setter acts only on a different appliance. It unhooks the old one before hooking up
        /// the new one, and setting null just unhooks.
        /// </summary>
        public IAppliance Appliance
        {
            get { return m_appliance; }
            set
            {
                if (m_appliance != value)
                {
                    if (m_appliance != null)
                    {
                        UnwireAppliance();
                    }

                    m_appliance = value;

                    if (m_appliance != null)
                    {
                        WireAppliance();
                        OnNeedsAttentionChanged(m_appliance);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the system log for the current appliance, then sends the clear-event command
        /// through the appliance's Comm.
        /// </summary>
        private void NeedsAttention_Click(object sender, RoutedEventArgs e)
        {
            // Mark all system log entries as being viewed
            SystemLogInstance.DisplaySystemLog(Appliance);
             
            // Clear the Needs attention flag of the appliance
            Appliance.Comm.Execute(new AdminClearEventCommand(true, null), false);
        }
    }
}
