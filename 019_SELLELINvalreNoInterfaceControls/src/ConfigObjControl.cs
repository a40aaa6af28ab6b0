/*
 * Shows the mode of a configuration object as one of several icons from its control template and
 * picks a matching tooltip. Mode, Invalid and Freeze, along with the brushes and tooltip texts,
 * are dependency properties whose change callbacks push the new state into four template parts
 * cached by OnApplyTemplate. Before the template is applied those fields are null, so the
 * callbacks change only the tooltip. The tooltip follows one priority: Invalid first, then the
 * mode (with a freeze variant for Running and Stopped), then NormalToolTip for any other mode.
 * Freeze swaps the run and stop fills to FreezeBrush.
 */
namespace SELLELIN.valreNo.InterfaceControls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;

    /// <summary>
    /// This control visualizes the actual, planned, and effective mode of
    /// the configuration object.
    /// </summary>
    [TemplatePart(Name = "PART_RunIcon", Type = typeof(Shape))]
    [TemplatePart(Name = "PART_StopIcon", Type = typeof(Shape))]
    [TemplatePart(Name = "PART_FaultedIcon", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_InvalidIcon", Type = typeof(FrameworkElement))]
    public class ConfigObjControl : ContentControl
    {
        #region Dependency properties
        /// <summary>
        /// NormalToolTip has no change callback, so a new value appears only when UpdateToolTip
        /// next runs, which happens after a Mode, Invalid or Freeze change.
        /// </summary>
        public static readonly DependencyProperty NormalToolTipProperty =
            DependencyProperty.Register("NormalToolTip", typeof(string), typeof(ConfigObjControl),
            new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Defaults to None. Like any mode other than Running, Stopped and Faulted, None matches no
        /// part, so no icon is made visible for it.
        /// </summary>
        public static readonly DependencyProperty ModeProperty =
            DependencyProperty.Register("Mode", typeof(ConfigObjMode), typeof(ConfigObjControl),
            new FrameworkPropertyMetadata(ConfigObjMode.None, FrameworkPropertyMetadataOptions.AffectsRender, OnModeChanged));

        /// <summary>
        /// The run and stop brushes are used only while Freeze is false. Their callbacks skip the
        /// fill while frozen, and OnFreezeChanged puts them back when Freeze turns off.
        /// </summary>
        public static readonly DependencyProperty RunBrushProperty =
            DependencyProperty.Register("RunBrush", typeof(Brush), typeof(ConfigObjControl),
            new FrameworkPropertyMetadata((Brush)Brushes.Lime, FrameworkPropertyMetadataOptions.AffectsRender, OnRunBrushChanged));

        public static readonly DependencyProperty RunToolTipProperty =
            DependencyProperty.Register("RunToolTip", typeof(string), typeof(ConfigObjControl),
            new FrameworkPropertyMetadata(null, OnRunToolTipChanged));

        public static readonly DependencyProperty RunFreezeToolTipProperty =
            DependencyProperty.Register("RunFreezeToolTip", typeof(string), typeof(ConfigObjControl),
            new FrameworkPropertyMetadata(null, OnRunFreezeToolTipChanged));

        public static readonly DependencyProperty StopBrushProperty =
            DependencyProperty.Register("StopBrush", typeof(Brush), typeof(ConfigObjControl),
            new FrameworkPropertyMetadata((Brush)Brushes.Red, FrameworkPropertyMetadataOptions.AffectsRender, OnStopBrushChanged));

        public static readonly DependencyProperty StopToolTipProperty =
            DependencyProperty.Register("StopToolTip", typeof(string), typeof(ConfigObjControl),
            new FrameworkPropertyMetadata(null, OnStopToolTipChanged));

        public static readonly DependencyProperty StopFreezeToolTipProperty =
            DependencyProperty.Register("StopFreezeToolTip", typeof(string), typeof(ConfigObjControl),
            new FrameworkPropertyMetadata(null, OnStopFreezeToolTipChanged));

        public static readonly DependencyProperty FaultedToolTipProperty =
            DependencyProperty.Register("FaultedToolTip", typeof(string), typeof(ConfigObjControl),
            new FrameworkPropertyMetadata(null, OnFaultedToolTipChanged));

        /// <summary>
        /// Invalid does not depend on Mode. Its part is shown alongside whatever mode part is
        /// visible, and its tooltip overrides every mode tooltip.
        /// </summary>
        public static readonly DependencyProperty InvalidProperty =
            DependencyProperty.Register("Invalid", typeof(bool), typeof(ConfigObjControl),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, OnInvalidChanged));

        public static readonly DependencyProperty InvalidToolTipProperty =
            DependencyProperty.Register("InvalidToolTip", typeof(string), typeof(ConfigObjControl),
            new FrameworkPropertyMetadata(null, OnInvalidToolTipChanged));

        public static readonly DependencyProperty FreezeProperty =
            DependencyProperty.Register("Freeze", typeof(bool), typeof(ConfigObjControl),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, OnFreezeChanged));

        /// <summary>
        /// The default is a single SolidColorBrush instance created once, and every control that
        /// leaves FreezeBrush unset shares it as its default value.
        /// </summary>
        public static readonly DependencyProperty FreezeBrushProperty =
            DependencyProperty.Register("FreezeBrush", typeof(Brush), typeof(ConfigObjControl),
            new FrameworkPropertyMetadata(new SolidColorBrush(Color.FromRgb(128, 129, 128)), FrameworkPropertyMetadataOptions.AffectsRender, OnFreezeBrushChanged));
        #endregion

        /// <summary>
        /// Points DefaultStyleKey at this type so the control takes the theme style keyed by
        /// ConfigObjControl. Without it the ContentControl style would apply, and no PART_ element
        /// would be found.
        /// </summary>
        static ConfigObjControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ConfigObjControl), new FrameworkPropertyMetadata(typeof(ConfigObjControl)));
        }

        public ConfigObjControl()
        {
        }

        /// <summary>
        /// Looks up the template parts and brings them into line with the current property values,
        /// since changes made before this point found null fields. It only makes parts visible: the
        /// part for the current mode and, when Invalid is true, the invalid part. Other parts keep
        /// the visibility the template gives them, and the tooltip is not set here.
        /// </summary>
        public override void OnApplyTemplate()
        {
            runIcon = this.Template.FindName("PART_RunIcon", this) as Shape;
            if (runIcon != null)
            {
                runIcon.Fill = (Freeze) ? FreezeBrush : RunBrush;
            }

            stopIcon = this.Template.FindName("PART_StopIcon", this) as Shape;
            if (stopIcon != null)
            {
                stopIcon.Fill = (Freeze) ? FreezeBrush : StopBrush;
            }

            // The faulted part takes no fill, so Freeze never alters how it looks.
            faultedIcon = this.Template.FindName("PART_FaultedIcon", this) as FrameworkElement;

            switch (Mode)
            {
                case ConfigObjMode.Running:
                    if (runIcon != null)
                    {
                        runIcon.Visibility = Visibility.Visible;
                    }
                    break;

                case ConfigObjMode.Stopped:
                    if (stopIcon != null)
                    {
                        stopIcon.Visibility = Visibility.Visible;
                    }
                    break;

                case ConfigObjMode.Faulted:
                    if (faultedIcon != null)
                    {
                        faultedIcon.Visibility = Visibility.Visible;
                    }
                    break;

                default:
                    break;
            }

            invalidIcon = this.Template.FindName("PART_InvalidIcon", this) as FrameworkElement;

            if (invalidIcon != null && Invalid)
            {
                invalidIcon.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Picks the tooltip by priority. Example: with Invalid false, Mode Running and Freeze
        /// true, the result is RunFreezeToolTip; setting Invalid to true then gives InvalidToolTip
        /// whatever the mode. Faulted has a single text and ignores Freeze.
        /// </summary>
        private void UpdateToolTip()
        {
            if (Invalid)
            {
                this.ToolTip = InvalidToolTip;
            }
            else
            {
                switch (Mode)
                {
                    case ConfigObjMode.Running:
                        this.ToolTip = (Freeze) ? RunFreezeToolTip : RunToolTip;
                        break;

                    case ConfigObjMode.Stopped:
                        this.ToolTip = (Freeze) ? StopFreezeToolTip : StopToolTip;
                        break;

                    case ConfigObjMode.Faulted:
                        this.ToolTip = FaultedToolTip;
                        break;

                    default:
                        this.ToolTip = NormalToolTip;
                        break;
                }
            }
        }

        public string NormalToolTip
        {
            get { return (string)GetValue(NormalToolTipProperty); }
            set { SetValue(NormalToolTipProperty, value); }
        }

        public ConfigObjMode Mode
        {
            get { return (ConfigObjMode)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }
        /// <summary>
        /// Uses both the old and the new value, so only the old mode's part is hidden and only the
        /// new one shown. Example: Running to Stopped hides runIcon, shows stopIcon, then
        /// recomputes the tooltip; None to Faulted hides nothing and shows faultedIcon. Any part
        /// that is still null is skipped.
        /// </summary>
        private static void OnModeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ConfigObjControl control = obj as ConfigObjControl;

            switch ((ConfigObjMode)args.OldValue)
            {
                case ConfigObjMode.Running:
                    if (control.runIcon != null)
                    {
                        control.runIcon.Visibility = Visibility.Hidden;
                    }
                    break;

                case ConfigObjMode.Stopped:
                    if (control.stopIcon != null)
                    {
                        control.stopIcon.Visibility = Visibility.Hidden;
                    }
                    break;

                case ConfigObjMode.Faulted:
                    if (control.faultedIcon != null)
                    {
                        control.faultedIcon.Visibility = Visibility.Hidden;
                    }
                    break;

                default:
                    break;
            }

            switch ((ConfigObjMode)args.NewValue)
            {
                case ConfigObjMode.Running:
                    if (control.runIcon != null)
                    {
                        control.runIcon.Visibility = Visibility.Visible;
                    }
                    break;

                case ConfigObjMode.Stopped:
                    if (control.stopIcon != null)
                    {
                        control.stopIcon.Visibility = Visibility.Visible;
                    }
                    break;

                case ConfigObjMode.Faulted:
                    if (control.faultedIcon != null)
                    {
                        control.faultedIcon.Visibility = Visibility.Visible;
                    }
                    break;

                default:
                    break;
            }

            control.UpdateToolTip();
        }

        public Brush RunBrush
        {
            get { return GetValue(RunBrushProperty) as Brush; }
            set { SetValue(RunBrushProperty, value); }
        }
        /// <summary>
        /// The new run fill is applied only when not frozen. While frozen, the value waits until
        /// OnFreezeChanged reads it.
        /// </summary>
        private static void OnRunBrushChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ConfigObjControl control = obj as ConfigObjControl;
            if (control.runIcon != null && !control.Freeze)
            {
                control.runIcon.Fill = control.RunBrush;
            }
        }

        public string RunToolTip
        {
            get { return GetValue(RunToolTipProperty) as string; }
            set { SetValue(RunToolTipProperty, value); }
        }
        /// <summary>
        /// Each tooltip-text callback writes ToolTip only when that text is the one UpdateToolTip
        /// would choose right now, so a change to an inactive text is stored but not shown. For
        /// instance, setting RunToolTip while Mode is Stopped leaves the tooltip alone.
        /// </summary>
        private static void OnRunToolTipChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ConfigObjControl control = obj as ConfigObjControl;
            if (!control.Invalid && control.Mode == ConfigObjMode.Running && !control.Freeze)
            {
                control.ToolTip = control.RunToolTip;
            }
        }

        public string RunFreezeToolTip
        {
            get { return GetValue(RunFreezeToolTipProperty) as string; }
            set { SetValue(RunFreezeToolTipProperty, value); }
        }
        /// <summary>
        /// Same rule, for Running with Freeze on.
        /// </summary>
        private static void OnRunFreezeToolTipChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ConfigObjControl control = obj as ConfigObjControl;
            if (!control.Invalid && control.Mode == ConfigObjMode.Running && control.Freeze)
            {
                control.ToolTip = control.RunFreezeToolTip;
            }
        }

        public Brush StopBrush
        {
            get { return GetValue(StopBrushProperty) as Brush; }
            set { SetValue(StopBrushProperty, value); }
        }
        /// <summary>
        /// The stop fill follows the same freeze rule as the run fill.
        /// </summary>
        private static void OnStopBrushChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ConfigObjControl control = obj as ConfigObjControl;
            if (control.stopIcon != null && !control.Freeze)
            {
                control.stopIcon.Fill = control.StopBrush;
            }
        }

        public string StopToolTip
        {
            get { return GetValue(StopToolTipProperty) as string; }
            set { SetValue(StopToolTipProperty, value); }
        }
        private static void OnStopToolTipChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ConfigObjControl control = obj as ConfigObjControl;
            if (!control.Invalid && control.Mode == ConfigObjMode.Stopped && !control.Freeze)
            {
                control.ToolTip = control.StopToolTip;
            }
        }

        public string StopFreezeToolTip
        {
            get { return GetValue(StopFreezeToolTipProperty) as string; }
            set { SetValue(StopFreezeToolTipProperty, value); }
        }
        /// <summary>
        /// Same rule, for Stopped with Freeze on.
        /// </summary>
        private static void OnStopFreezeToolTipChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ConfigObjControl control = obj as ConfigObjControl;
            if (!control.Invalid && control.Mode == ConfigObjMode.Stopped && control.Freeze)
            {
                control.ToolTip = control.StopFreezeToolTip;
            }
        }

        public string FaultedToolTip
        {
            get { return GetValue(FaultedToolTipProperty) as string; }
            set { SetValue(FaultedToolTipProperty, value); }
        }
        /// <summary>
        /// Faulted has no freeze variant, so only Invalid and Mode are tested.
        /// </summary>
        private static void OnFaultedToolTipChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ConfigObjControl control = obj as ConfigObjControl;
            if (!control.Invalid && control.Mode == ConfigObjMode.Faulted)
            {
                control.ToolTip = control.FaultedToolTip;
            }
        }

        public bool Invalid
        {
            get { return (bool)GetValue(InvalidProperty); }
            set { SetValue(InvalidProperty, value); }
        }
        /// <summary>
        /// Recomputes the tooltip first, then shows or hides the invalid part. Hidden keeps the
        /// part's layout space, as it does for the mode parts.
        /// </summary>
        private static void OnInvalidChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ConfigObjControl control = obj as ConfigObjControl;

            control.UpdateToolTip();

            if (control.invalidIcon != null)
            {
                if (control.Invalid)
                {
                    control.invalidIcon.Visibility = Visibility.Visible;
                }
                else
                {
                    control.invalidIcon.Visibility = Visibility.Hidden;
                }
            }
        }

        public string InvalidToolTip
        {
            get { return GetValue(InvalidToolTipProperty) as string; }
            set { SetValue(InvalidToolTipProperty, value); }
        }
        /// <summary>
        /// The new text is shown at once only while Invalid is true, because that is the only state
        /// in which UpdateToolTip picks it.
        /// </summary>
        private static void OnInvalidToolTipChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ConfigObjControl control = obj as ConfigObjControl;
            if (control.Invalid)
            {
                control.ToolTip = control.InvalidToolTip;
            }
        }

        public bool Freeze
        {
            get { return (bool)GetValue(FreezeProperty); }
            set { SetValue(FreezeProperty, value); }
        }
        /// <summary>
        /// Swaps the run and stop fills together: FreezeBrush when frozen, their own brushes
        /// otherwise. It then recomputes the tooltip, because Running and Stopped have freeze
        /// variants.
        /// </summary>
        private static void OnFreezeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ConfigObjControl control = obj as ConfigObjControl;

            if (control.Freeze)
            {
                if (control.runIcon != null)
                {
                    control.runIcon.Fill = control.FreezeBrush;
                }
                if (control.stopIcon != null)
                {
                    control.stopIcon.Fill = control.FreezeBrush;
                }
            }
            else
            {
                if (control.runIcon != null)
                {
                    control.runIcon.Fill = control.RunBrush;
                }
                if (control.stopIcon != null)
                {
                    control.stopIcon.Fill = control.StopBrush;
                }
            }

            control.UpdateToolTip();
        }

        public Brush FreezeBrush
        {
            get { return GetValue(FreezeBrushProperty) as Brush; }
            set { SetValue(FreezeBrushProperty, value); }
        }
        /// <summary>
        /// A new FreezeBrush reaches the icons only while frozen; otherwise it is picked up at the
        /// next switch to frozen.
        /// </summary>
        private static void OnFreezeBrushChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ConfigObjControl control = obj as ConfigObjControl;
            if (control.Freeze)
            {   
                if (control.runIcon != null)
                {
                    control.runIcon.Fill = control.FreezeBrush;
                }
                if (control.stopIcon != null)
                {
                    control.stopIcon.Fill = control.FreezeBrush;
                }
            }
        }

        /// <summary>
        /// Template parts cached by OnApplyTemplate. They stay null until the template is applied,
        /// or when the template lacks the part or it has another type, and every use checks for
        /// null.
        /// </summary>
        private Shape runIcon;
        private Shape stopIcon;
        private FrameworkElement faultedIcon;
        private FrameworkElement invalidIcon;
    }
}
