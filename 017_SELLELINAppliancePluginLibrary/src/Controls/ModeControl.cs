/*
 * Templated on/off switch that maps a desired mode plus two flags onto visual states in three
 * groups. DesiredState shows the requested mode, Mode shows the phase, and ActualState shows the
 * settled result. Changes to IsLoading or ForceStop, the control loading, and SetState each
 * recompute the states through UpdateState. SetState marks the control as loading, so it shows
 * Starting or Stopping until IsLoading is set back to false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace SELLELIN.AppliancePluginLibrary.Controls
{
    [TemplateVisualState(GroupName = "Mode", Name = "Started")]
    [TemplateVisualState(GroupName = "DesiredState", Name = "DesiredOff")]
    [TemplateVisualState(GroupName = "Mode", Name = "StopForced")]
    [TemplateVisualState(GroupName = "ActualState", Name = "ActualOn")]
    [TemplateVisualState(GroupName = "Mode", Name = "Stopped")]
    [TemplateVisualState(GroupName = "Mode", Name = "Stopping")]
    [TemplateVisualState(GroupName = "Mode", Name = "Starting")]
    [TemplateVisualState(GroupName = "DesiredState", Name = "DesiredOn")]
    [TemplateVisualState(GroupName = "ActualState", Name = "ForcedOff")]
    [TemplateVisualState(GroupName = "ActualState", Name = "ActualOff")]
    public class ModeControl : Control
    {
        static ModeControl()
        {
            StateProperty = DependencyProperty.Register("State", typeof(Mode), typeof(ModeControl), new UIPropertyMetadata(Mode.Stopped, OnModeStateChanged));
            IsLoadingProperty = DependencyProperty.Register("IsLoading", typeof(bool), typeof(ModeControl), new UIPropertyMetadata(false, OnIsLoadingChanged));
            ForceStopProperty = DependencyProperty.Register("ForceStop", typeof(bool), typeof(ModeControl), new UIPropertyMetadata(false, OnForceStopChanged));

            // Makes WPF look up the default style by this type; that style supplies the template
            // holding the visual states.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ModeControl), new FrameworkPropertyMetadata(typeof(ModeControl)));
        }

        public ModeControl()
        {
            Loaded += ModeControl_Loaded;
        }

        void ModeControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The first update skips transitions so the control appears directly in its current
            // state instead of animating from the template's default.
            UpdateState(false);
        }

        #region State

        public static readonly DependencyProperty StateProperty;
		public Mode State
		{
			get
			{
                return (Mode)GetValue(StateProperty);
            }
			set
			{
                SetValue(StateProperty, value);
            }
		}

        private static void OnModeStateChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
        }
        #endregion

        #region IsLoading

        public static readonly DependencyProperty IsLoadingProperty;
        public bool IsLoading
        {
            get
            {
                return (bool)GetValue(IsLoadingProperty);
            }
            set
            {
                SetValue(IsLoadingProperty, value);
            }
        }

        private static void OnIsLoadingChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ModeControl mc = obj as ModeControl;
            mc.UpdateState();
        }

        #endregion

        #region ForceStop

        public static readonly DependencyProperty ForceStopProperty;
        public bool ForceStop
        {
            get
            {
                return (bool)GetValue(ForceStopProperty);
            }
            set
            {
                SetValue(ForceStopProperty, value);
            }
        }

        private static void OnForceStopChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ModeControl mc = obj as ModeControl;
            mc.UpdateState();
        }
        #endregion

        private void UpdateState(bool useTransitions = true)
        {
            // While TurnOffTransitions is set it overrides the caller, so every state change snaps
            // without animation.
            if (TurnOffTransitions)
                useTransitions = false;

            // IsLoading takes priority over ForceStop. Running with IsLoading sets only DesiredOn
            // and Starting, leaving ActualState as it was. Any Mode other than Running or Stopped
            // leaves the visual states unchanged.
            switch (State)
            {
                case Mode.Running:
                    VisualStateManager.GoToState(this, "DesiredOn", useTransitions);

                    if (IsLoading)
                        VisualStateManager.GoToState(this, "Starting", useTransitions);
                    else if (ForceStop)
                    {
                        VisualStateManager.GoToState(this, "StopForced", useTransitions);
                        VisualStateManager.GoToState(this, "ForcedOff", useTransitions);
                    }
                    else
                    {
                        VisualStateManager.GoToState(this, "Started", useTransitions);
                        VisualStateManager.GoToState(this, "ActualOn", useTransitions);
                    }
                    break;
                case Mode.Stopped:
                    VisualStateManager.GoToState(this, "DesiredOff", useTransitions);
                    if (IsLoading)
                        VisualStateManager.GoToState(this, "Stopping", useTransitions);
                    else
                    {
                        VisualStateManager.GoToState(this, "Stopped", useTransitions);
                        VisualStateManager.GoToState(this, "ActualOff", useTransitions);
                    }
                    break;
            }
        }

        /// <summary>
        /// Only flips between Running and Stopped; any other Mode is left alone.
        /// </summary>
        public void ToggleMode()
        {
            if (State == Mode.Running)
                SetState(Mode.Stopped);
            else if (State == Mode.Stopped)
                SetState(Mode.Running);
        }

        public void SetState(Mode state)
        {
            // Asking for the current mode returns early, so IsLoading is not set and the visuals
            // stay as they are.
            if (State == state)
                return;

            switch (state)
            {
                case Mode.Running:
                    // IsLoading is set first, and its callback repaints with the old State. For
                    // Stopped to Running this briefly shows DesiredOff plus Stopping; the call
                    // below then ends in DesiredOn plus Starting.
                    IsLoading = true;
                    State = Mode.Running;
                    break;
                case Mode.Stopped:
                    IsLoading = true;
                    State = Mode.Stopped;
                    break;
            }

            // Needed because assigning State does not run UpdateState: its change callback is
            // empty.
            UpdateState();
        }

        /// <summary>
        /// Read on each UpdateState call; setting it does not refresh the current visuals.
        /// </summary>
        public bool TurnOffTransitions { get; set; }
    }
}
