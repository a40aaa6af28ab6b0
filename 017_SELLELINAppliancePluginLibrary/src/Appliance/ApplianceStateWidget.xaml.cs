/*
 * Shows an appliance's run mode and lets the user toggle it. While the control is loaded, a
 * PropertyObserver watches the appliance's Mode and State. Mode changes redraw the mode control,
 * State changes enable the control only while the appliance is Loaded, and unloading drops the
 * observer. A click checks the RUN permission, starts the appliance's Stop or Run operation and
 * sets the control to the target state at once; when the operation ends, the control is redrawn
 * from the real Mode. Each update goes through Execute.OnUIThread so the controls are touched on
 * the UI thread.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using MvvmPearls.Threading;
using MvvmPearls.Utilities;
using SELLELIN.AppliancePluginLibrary.Appliance;
using ConfigMode = SELLELIN.valreNo.CommBase.ConfigBase.Mode;
using Permission = SELLELIN.valreNo.CommBase.Security.Permission;

namespace SELLELIN.AppliancePluginLibrary.Appliance
{
    public partial class ApplianceStateWidget : UserControl
    {
        public ApplianceStateWidget(IAppliance appliance)
        {
            InitializeComponent();
            Appliance = appliance;
            Loaded += ApplianceStateWidget_Loaded;
            Unloaded += ApplianceStateWidget_Unloaded;
        }

        void ApplianceStateWidget_Loaded(object sender, RoutedEventArgs e)
        {
            // A new observer is created on each load and set back to null on unload, which keeps
            // repeated load and unload cycles from stacking handlers.
            m_obs = new PropertyObserver<IAppliance>(Appliance);
            m_obs.RegisterHandler("Mode",
                app => Execute.OnUIThread(UpdateState));
            m_obs.RegisterHandler("State", OnApplianceStateChanged);
            // The first draw skips transitions, so the control jumps straight to the current mode.
            UpdateState(false);
            // State changes before this load, or while unloaded, were not observed, so IsEnabled is
            // set from the current state here.
            OnApplianceStateChanged(Appliance);
        }

        void ApplianceStateWidget_Unloaded(object sender, RoutedEventArgs e)
        {
            if (m_obs != null)
            {
                m_obs.UnregisterHandler("Mode");
                m_obs.UnregisterHandler("State");
                m_obs = null;
            }
        }

        void OnApplianceStateChanged(IAppliance appliance)
        {
            Execute.OnUIThread(() => IsEnabled = appliance.State == ApplianceState.Loaded);
        }

        public IAppliance Appliance { get; private set; }

        private void Mode_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            OnModeCtrlClicked();
        }

        public void OnModeCtrlClicked()
        {
            // A restricted RUN permission only shows a message. The message says "stop" when the
            // appliance is Running and "start" otherwise.
            if (Appliance.Security.Restricted(Permission.RUN))
            {
                var action = Appliance.Mode == ConfigMode.Running ? "stop" : "start";
                ServicesContainer.MessageBox.Show("You do not have the necessary privileges to " + action +
                    " this appliance. Please contact an administrator to get the appropriate permissions or have them " +
                    action + " the appliance.", "Permission denied", MessageBoxButton.OK,
                    MessageBoxImage.Exclamation, MessageBoxResult.OK);
                return;
            }

            if (Appliance.Mode == ConfigMode.Running)
            {
                // ContinueWith redraws from the actual Mode once the operation task ends, whatever
                // its outcome.
                Appliance.Stop.Start().ContinueWith(task => Execute.OnUIThread(UpdateState));
                Appliance.Mode = ConfigMode.Running;
                mode.SetState(Controls.Mode.Stopped);
                return;
            }

            Appliance.Run.Start().ContinueWith(task => Execute.OnUIThread(UpdateState));
            Appliance.Mode = ConfigMode.Halted;
            mode.SetState(Controls.Mode.Running);
        }

        void UpdateState()
        {
            UpdateState(true);
        }

        /// <summary>
        /// TurnOffTransitions is set only for the non-animated draw and is cleared at the end of
        /// every call, so later updates animate again. IsLoading is also cleared on every call.
        /// </summary>
        void UpdateState(bool useTransitions)
        {
            if (!useTransitions)
            {
                mode.TurnOffTransitions = true;
            }

            if (Appliance.Mode == ConfigMode.Running)
            {
                mode.SetState(Controls.Mode.Running);
            }
            else
            {
                mode.SetState(Controls.Mode.Stopped);
            }

            mode.IsLoading = false;
            mode.TurnOffTransitions = false;
        }
        
        private PropertyObserver<IAppliance> m_obs;
    }
}
