namespace MvvmPearls.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Data;
    using System.Globalization;
    using SELLELIN.Tools;

    /// <summary>
    /// Represents a Control that has controls for incrementing
    /// and decrementing values.
    /// </summary>
    [TemplatePart(Name="MouseSpin_PART", Type=typeof(UIElement))]
    public class Spinner: Control
    {
        /// <summary>
        /// Defaults to "0" so the text matches the default Value before anything is set.
        /// </summary>
        public static readonly DependencyProperty TextValueProperty =
            DependencyProperty.Register("TextValue",
            typeof(string), typeof(Spinner),
            new FrameworkPropertyMetadata("0", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                new PropertyChangedCallback(OnTextValueChanged),
                new CoerceValueCallback(OnCoerceTextValue))
            { DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

        /// <summary>
        /// The full int range is allowed by default; coercion keeps Value between Minimum and
        /// Maximum as they stand when Value is set.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value",
            typeof(int), typeof(Spinner),
            new FrameworkPropertyMetadata((int)0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                new PropertyChangedCallback(OnValueChanged),
                new CoerceValueCallback(OnCoerceValue))
            { DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

        /// <summary>
        /// Minimum and Maximum are coerced against each other only when set. A coerced limit is not
        /// re-evaluated when the other limit moves later. So with Maximum set to 5 before Minimum
        /// is set to 10, Minimum stays 5 even if Maximum is later raised.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum",
            typeof(int), typeof(Spinner),
            new UIPropertyMetadata(
                int.MinValue,
                new PropertyChangedCallback(OnMinimumChanged),
                new CoerceValueCallback(OnCoerceMinimum)));

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum",
            typeof(int), typeof(Spinner),
            new UIPropertyMetadata(
                int.MaxValue,
                new PropertyChangedCallback(OnMaximumChanged),
                new CoerceValueCallback(OnCoerceMaximum)));

        /// <summary>
        /// A null format makes Int32.ToString use the general format.
        /// </summary>
        public static readonly DependencyProperty TextValueFormatProperty =
            DependencyProperty.Register("TextValueFormat",
            typeof(string), typeof(Spinner),
            new UIPropertyMetadata(
                null,
                new PropertyChangedCallback(OnTextValueFormatChanged)));

        public static readonly DependencyProperty AllowRolloverProperty =
            DependencyProperty.Register("AllowRollover",
            typeof(bool), typeof(Spinner),
            new UIPropertyMetadata(true));

        /// <summary>
        /// Value units per device-independent pixel of vertical drag; 0.25 means four pixels per
        /// step.
        /// </summary>
        public static readonly DependencyProperty MouseSensitivityProperty =
            DependencyProperty.Register("MouseSensitivity",
            typeof(double), typeof(Spinner),
            new UIPropertyMetadata(0.25d));

        public static readonly DependencyProperty MaxTextLengthProperty =
            DependencyProperty.Register("MaxTextLength",typeof(int), typeof(Spinner),
            new UIPropertyMetadata(int.MaxValue));

        private static RoutedCommand _incrementCommand =
                new RoutedCommand("IncrementCommand", typeof(Spinner));
        private static RoutedCommand _decrementCommand =
            new RoutedCommand("DecrementCommand", typeof(Spinner));
        /// <summary>
        /// The style key override lets the control pick up its default theme style. The class-level
        /// command bindings make every Spinner answer Increment and Decrement without per-instance
        /// bindings.
        /// </summary>
        static Spinner()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                    typeof(Spinner),
                    new FrameworkPropertyMetadata(typeof(Spinner)));
            CommandManager.RegisterClassCommandBinding(
                typeof(Spinner),
                new CommandBinding(_incrementCommand,
                    OnExecuteIncrement, OnCanExecuteIncrement));
            CommandManager.RegisterClassCommandBinding(
                typeof(Spinner),
                new CommandBinding(_decrementCommand,
                    OnExecuteDecrement, OnCanExecuteDecrement));
        }

        /// <summary>
        /// Invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate()"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The drag part is optional; a template without MouseSpin_PART simply has no mouse
            // spinning.
            UIElement MouseSpin = base.GetTemplateChild("MouseSpin_PART") as UIElement;
            if (MouseSpin != null)
            {
                MouseSpin.MouseLeftButtonDown +=
                        new MouseButtonEventHandler(spinCtrl_MouseLeftButtonDown);
                MouseSpin.MouseMove +=
                        new MouseEventHandler(spinCtrl_MouseMove);
                MouseSpin.MouseLeftButtonUp +=
                        new MouseButtonEventHandler(spinCtrl_MouseLeftButtonUp);
            }
        }

        /// <summary>
        /// Records the press position and the Value at that moment so each move is measured from
        /// the start of the drag, not from the previous move.
        /// </summary>
        private void spinCtrl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            UIElement uiElement = sender as UIElement;
            // Capture keeps move and release events coming to the part after the pointer leaves
            // it.
            uiElement.CaptureMouse();
            m_start = e.GetPosition(uiElement);
            m_baseValue = Value;
            m_mouseSpin = true;
            // Marks the press handled so it does not route on to parent elements.
            e.Handled = true;
        }

        /// <summary>
        /// Screen Y grows downward, so the change is subtracted and dragging up raises Value. For
        /// example, at sensitivity 0.25, dragging up 20 pixels gives diff.Y = -20 and change = -5,
        /// so Value becomes the start value plus 5. Because the total change is recomputed from the
        /// start each time, rounding never accumulates. Dragging clamps at the limits through
        /// coercion and never rolls over.
        /// </summary>
        private void spinCtrl_MouseMove(object sender, MouseEventArgs e)
        {
            if (m_mouseSpin)
            {
                UIElement uiElement = sender as UIElement;
                Point currentPos = e.GetPosition(uiElement);
                Vector diff = currentPos - m_start;
                int change = MathUtility.RoundToInt(diff.Y * MouseSensitivity);
                Value = m_baseValue - change;
            }
        }

        /// <summary>
        /// Only releases capture when this part started the drag.
        /// </summary>
        private void spinCtrl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (m_mouseSpin)
            {
                UIElement uiElement = sender as UIElement;
                uiElement.ReleaseMouseCapture();
                m_mouseSpin = false;
            }
        }

        /// <summary>
        /// Gets or sets the TextValue property.  This dependency property 
        /// indicates the textual value of the <see cref="Spinner"/> (without formatting).
        /// </summary>
        public string TextValue
        {
            get { return (string)GetValue(TextValueProperty); }
            set { SetValue(TextValueProperty, value); }
        }

        /// <summary>
        /// Text that does not parse as an integer is replaced by the current Value, so the text
        /// cannot hold an invalid number. Text out of range is replaced by the nearer limit. Text
        /// in range is kept exactly as typed.
        /// </summary>
        private static object OnCoerceTextValue(DependencyObject d, object value)
        {
            Spinner spinner = d as Spinner;
            string strValue = (string)value;
            int intValue;
            if (!Int32.TryParse(strValue,
                NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
                NumberStyles.AllowLeadingSign | NumberStyles.AllowTrailingSign |
                NumberStyles.AllowParentheses | NumberStyles.AllowThousands |
                NumberStyles.AllowExponent,
                CultureInfo.CurrentUICulture, out intValue))
            {
                return spinner.Value.ToString();
            }
            else
            {
                if (intValue > spinner.Maximum)
                    return spinner.Maximum.ToString();
                else if (intValue < spinner.Minimum)
                    return spinner.Minimum.ToString();
                else
                    return strValue;
            }
        }

        /// <summary>
        /// Pushes the text back into Value, where it is coerced again.
        /// </summary>
        private static void OnTextValueChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            Spinner spinner = depObj as Spinner;
            string strValue = (string)e.NewValue;
            spinner.Value = Int32.Parse(strValue,
                NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
                NumberStyles.AllowLeadingSign | NumberStyles.AllowTrailingSign |
                NumberStyles.AllowParentheses | NumberStyles.AllowThousands |
                NumberStyles.AllowExponent,
                CultureInfo.CurrentUICulture);
        }

        /// <summary>
        /// Fires whenever the <see cref="Value"/> is coerced or changed.
        /// </summary>
        public event EventHandler ValueChanged;

        /// <summary>
        /// Gets or sets the Value property.  This dependency property
        /// indicates the value associated with the <see cref="Spinner"/>.
        /// </summary>
        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static object OnCoerceValue(DependencyObject d, object value)
        {
            Spinner spinner = d as Spinner;
            int intValue = (int)value;
            if (intValue > spinner.Maximum)
                return spinner.Maximum;
            else if (intValue < spinner.Minimum)
                return spinner.Minimum;
            else
                return intValue;
        }

        /// <summary>
        /// Keeps TextValue in step with Value, formatted with TextValueFormat in the UI culture,
        /// the same culture used for parsing. Setting TextValue re-enters OnTextValueChanged.
        /// Assigning Value the number it already holds raises no second change, which ends the
        /// round trip.
        /// </summary>
        private static void OnValueChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            Spinner spinner = depObj as Spinner;
            int intValue = (int)e.NewValue;
            spinner.TextValue = intValue.ToString(spinner.TextValueFormat,
                CultureInfo.CurrentUICulture);
            spinner.ValueChanged.Raise(spinner, EventArgs.Empty);
        }

        /// <summary>
        /// Gets or sets the Minimum property.  This dependency property
        /// indicates the minimum limit for the value associated with the <see cref="Spinner"/>.
        /// </summary>
        public int Minimum
        {
            get { return (int)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        private static object OnCoerceMinimum(DependencyObject d, object value)
        {
            Spinner spinner = d as Spinner;
            int intValue = (int)value;
            if (intValue > spinner.Maximum)
                return spinner.Maximum;
            else
                return intValue;
        }

        /// <summary>
        /// Pulls Value up to a raised Minimum; Value's own coercion runs only when Value is set.
        /// </summary>
        private static void OnMinimumChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            Spinner spinner = depObj as Spinner;
            int intValue = (int)e.NewValue;
            if (spinner.Value < intValue)
                spinner.Value = intValue;
        }

        /// <summary>
        /// Gets or sets the Maximum property.  This dependency property
        /// indicates the maximum limit for the value associated with the <see cref="Spinner"/>.
        /// </summary>
        public int Maximum
        {
            get { return (int)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        private static object OnCoerceMaximum(DependencyObject d, object value)
        {
            Spinner spinner = d as Spinner;
            int intValue = (int)value;
            if (intValue < spinner.Minimum)
                return spinner.Minimum;
            else
               return intValue;
        }

        /// <summary>
        /// Pulls Value down to a lowered Maximum, mirroring OnMinimumChanged.
        /// </summary>
        private static void OnMaximumChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            Spinner spinner = depObj as Spinner;
            int intValue = (int)e.NewValue;
            if (spinner.Value > intValue)
                spinner.Value = intValue;
        }

        /// <summary>
        /// Gets or sets the TextValueFormat property.  This dependency property
        /// indicates the format used to display the value associated
        /// with the <see cref="Spinner"/> in TextValue.
        /// </summary>
        public string TextValueFormat
        {
            get { return (string)GetValue(TextValueFormatProperty); }
            set { SetValue(TextValueFormatProperty, value); }
        }

        /// <summary>
        /// Reformats the current Value at once so the displayed text follows a new format.
        /// </summary>
        private static void OnTextValueFormatChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            Spinner spinner = depObj as Spinner;
            spinner.TextValue = spinner.Value.ToString(e.NewValue as string,
                CultureInfo.CurrentUICulture);
        }

        /// <summary>
        /// Gets or sets the AllowRollover property.  This dependency property
        /// indicates if the <see cref="Spinner"/> should rollover when the
        /// maximum or minimum value is achieved and the user continues to
        /// increment or decrement.  For example, with the <see cref="Spinner"/>
        /// has AllowRollover set to true, the <see cref="Spinner"/> maximum value
        /// is 100, and at the maximum value the user attempts to increment the
        /// value again.  The value will roll over to the minimum value if
        /// AllowRollover is set to true.
        /// </summary>
        public bool AllowRollover
        {
            get { return (bool)GetValue(AllowRolloverProperty); }
            set { SetValue(AllowRolloverProperty, value); }
        }

        /// <summary>
        /// Gets or sets the MouseSensitivity property.  This dependency property
        /// indicates how much the value associated with the <see cref="Spinner"/>
        /// changes when the user moves the mouse.  The change of the value is the
        /// movement in the Y direction multiplied by the mouse sensitivity.
        /// </summary>
        public double MouseSensitivity
        {
            get { return (double)GetValue(MouseSensitivityProperty); }
            set { SetValue(MouseSensitivityProperty, value); }
        }

        /// <summary>
        /// Gets or sets the MaxTextLength property.  This dependency property
        /// indicates the maximum length of the text of the <see cref="Spinner"/>.
        /// </summary>
        public int MaxTextLength
        {
            get { return (int)GetValue(MaxTextLengthProperty); }
            set { SetValue(MaxTextLengthProperty, value); }
        }

        /// <summary>
        /// Gets the command for incrementing the spinner.
        /// </summary>
        public static RoutedCommand IncrementCommand
        {
            get { return _incrementCommand; }
        }

        /// <summary>
        /// Marks the command handled so it does not route past this Spinner.
        /// </summary>
        private static void OnExecuteIncrement(object sender, ExecutedRoutedEventArgs e)
        {
            Spinner spinner = sender as Spinner;
            spinner.Increment();
            e.Handled = true;
        }

        private static void OnCanExecuteIncrement(object sender, CanExecuteRoutedEventArgs e)
        {
            Spinner spinner = sender as Spinner;
            e.CanExecute = spinner.CanIncrement;
            e.Handled = true;
        }

        /// <summary>
        /// Causes the current <see cref="Value"/> to increment
        /// by exactly one unit.  If the value is at the maximum and 
        /// rollover is on, the value will be set to the minimum.
        /// </summary>
        public void Increment()
        {
            // The comparison guards the ++, so Value never overflows even at int.MaxValue.
            if (Value < Maximum)
                Value++;
            else if (AllowRollover)
                Value = Minimum;
        }

        /// <summary>
        /// Gets whether or not <see cref="Value"/> can be incremented.
        /// </summary>
        public bool CanIncrement
        {
            // With rollover on, this is always true, even when Minimum equals Maximum and the step
            // changes nothing.
            get { return AllowRollover || Value < Maximum; }
        }

        /// <summary>
        /// Gets the command for decrementing the spinner.
        /// </summary>
        public static RoutedCommand DecrementCommand
        {
            get { return _decrementCommand; }
        }

        private static void OnExecuteDecrement(object sender, ExecutedRoutedEventArgs e)
        {
            Spinner spinner = sender as Spinner;
            spinner.Decrement();
            e.Handled = true;
        }

        private static void OnCanExecuteDecrement(object sender, CanExecuteRoutedEventArgs e)
        {
            Spinner spinner = sender as Spinner;
            e.CanExecute = spinner.CanDecrement;
            e.Handled = true;
        }

        /// <summary>
        /// Causes the current <see cref="Value"/> to decrement
        /// by exactly one unit.  If the value is at the minimum and 
        /// rollover is on, the value will be set to the maximum.
        /// </summary>
        public void Decrement()
        {
            // The comparison guards the --, so Value never underflows even at int.MinValue.
            if (Value > Minimum)
                Value--;
            else if (AllowRollover)
                Value = Maximum;
        }

        /// <summary>
        /// Gets whether or not <see cref="Value"/> can be decremented.
        /// </summary>
        public bool CanDecrement
        {
            get { return AllowRollover || Value > Minimum; }
        }

        private bool m_mouseSpin = false;
        private Point m_start;
        private int m_baseValue = 0;
    }
}
