using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;
using SELLELIN.Tools;
using SELLELIN.Tools.ValidationRules;
using System.Windows.Input;
using System.Globalization;

namespace SELLELIN.Controls
{
    /// <summary>
    /// A compound textbox for holding an IP address.
    /// </summary>
    [TemplatePart(Name="PART_IP1", Type=typeof(TextBox))]
    [TemplatePart(Name="PART_IP3", Type=typeof(TextBox))]
    [TemplatePart(Name="PART_IP2", Type=typeof(TextBox))]
    [TemplatePart(Name="PART_IP4", Type=typeof(TextBox))]
    public class IPTextBox : TextBox
    {
        #region PartIndex
        /// <summary>
        /// The index of PART_IP1 within m_boxes.
        /// </summary>
        private int m_ip1Index = -1;
        
        /// <summary>
        /// The index of PART_IP2 within m_boxes.
        /// </summary>
        private int m_ip2Index = -1;
        
        /// <summary>
        /// The index of PART_IP3 within m_boxes.
        /// </summary>
        private int m_ip3Index = -1;
        
        /// <summary>
        /// The index of PART_IP4 within m_boxes.
        /// </summary>
        private int m_ip4Index = -1;
        #endregion

        #region TextBoxes
        /// <summary>
        /// A collection of the textboxes in the order they are placed in the GUI.
        /// The array can contain null elements.
        /// </summary>
        private TextBox[] m_boxes;
        #endregion

        #region Validation
        /// <summary>
        /// Defaults to true, so the range rule is attached when the template is applied unless this
        /// is cleared first.
        /// </summary>
        public static readonly DependencyProperty ValidateProperty = DependencyProperty.Register("Validate", typeof(bool), typeof(IPTextBox), new FrameworkPropertyMetadata(true, new PropertyChangedCallback(OnValidateChanged)));
        /// <summary>
        /// Used to enable or disable the internal validation rule.
        /// </summary>
        public bool Validate
        {
            get
            {
                return (bool)GetValue(IPTextBox.ValidateProperty);
            }
            set
            {
                SetValue(IPTextBox.ValidateProperty, value);
            }
        }

        /// <summary>
        /// Changes only reach the segment bindings once the control is loaded; before that,
        /// OnApplyTemplate reads Validate directly. Each change clears the rules first, so toggling
        /// never stacks duplicate rules.
        /// </summary>
        private static void OnValidateChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            IPTextBox box = obj as IPTextBox;
            if( box.IsLoaded )
            {
                if( (bool)args.NewValue )
                {
                    for( int i = 0; i < box.m_boxes.Length; i++ )
                    {
                        // Relies on OnApplyTemplate having bound every segment's Text; a segment
                        // without a binding expression would throw here.
                        Binding bind = box.m_boxes[i].GetBindingExpression(TextBox.TextProperty).ParentBinding;
                        bind.ValidationRules.Clear();
                        bind.ValidationRules.Add(new IntValidationRule(0, 255, true));
                    }
                }
                else
                {
                    for( int i = 0; i < box.m_boxes.Length; i++ )
                    {
                        Binding bind = box.m_boxes[i].GetBindingExpression(TextBox.TextProperty).ParentBinding;
                        bind.ValidationRules.Clear();
                    }
                }
            }
        }
        #endregion

        #region Text
        /// <summary>
        /// Text is overridden to bind two-way by default, so a consumer's binding receives the
        /// dotted string the segments compose.
        /// </summary>
        static IPTextBox()
        {
            TextProperty.OverrideMetadata(typeof(IPTextBox), new FrameworkPropertyMetadata("",
                FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                new PropertyChangedCallback(OnTextChanged)));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(IPTextBox), new FrameworkPropertyMetadata(typeof(IPTextBox)));
        }

        /// <summary>
        /// A null or empty Text blanks every segment; any other value is split across the segments.
        /// </summary>
        private static void OnTextChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            IPTextBox box = obj as IPTextBox;
            string text = args.NewValue as string;
            if( !String.IsNullOrEmpty(text) )
                box.SplitText(args.NewValue as string);
            else if( box.m_boxes != null )
            {
                for( int i = 0; i < box.m_boxes.Length; i++ )
                    box.m_boxes[i].Text = "";
            }
        }

        /// <summary>
        /// Does nothing until the template has produced segments. The split count is capped at the
        /// number of segments, so surplus dots stay in the last one: "1.2.3.4.5" gives "4.5" as the
        /// fourth segment.
        /// </summary>
        private void SplitText(string text)
        {
            if( m_boxes != null )
            {
                string[] parts = text.Split(new char[] { '.' }, m_boxes.Length);
                // Fewer parts than segments leaves the remaining segments unchanged, not blank.
                for( int i = 0; i < m_boxes.Length && i < parts.Length; i++ )
                    m_boxes[i].Text = parts[i];
            }
        }
        #endregion

        /// <summary>
        /// Collects whichever of the four parts exist, in order, and records each part's position
        /// among those found. If PART_IP2 is missing, PART_IP3 gets index 1, so the handlers work
        /// on positions rather than part names.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            List<TextBox> boxes = new List<TextBox>();
            int offset = 0;
            TextBox box = Template.FindName("PART_IP1", this) as TextBox;
            if( null != box )
            {
                boxes.Add(box);
                box.TextChanged += IP1TextChanged;
                box.PreviewKeyDown += IP1KeyDown;
                m_ip1Index = offset;
                offset++;
            }
            
            box = Template.FindName("PART_IP2", this) as TextBox;
            if( null != box )
            {
                boxes.Add(box);
                box.TextChanged += IP2TextChanged;
                box.PreviewKeyDown += IP2KeyDown;
                m_ip2Index = offset;
                offset++;
            }

            box = Template.FindName("PART_IP3", this) as TextBox;
            if( null != box )
            {
                boxes.Add(box);
                box.TextChanged += IP3TextChanged;
                box.PreviewKeyDown += IP3KeyDown;
                m_ip3Index = offset;
                offset++;
            }

            // The last segment gets no TextChanged handler, so filling it never moves focus out of
            // the control.
            box = Template.FindName("PART_IP4", this) as TextBox;
            if( null != box )
            {
                boxes.Add(box);
                box.PreviewKeyDown += IP4KeyDown;
                m_ip4Index = offset;
            }

            if( boxes.Count > 0 )
            {
                m_boxes = boxes.ToArray();
                StringCompounder compounder = new StringCompounder(m_boxes.Length);
                compounder.Spacer = ".";
                for( int i = 0; i < m_boxes.Length; i++ )
                {
                    // Each segment pushes only toward its compounder value (OneWayToSource, on
                    // every keystroke). Text flows back into the segments only through SplitText,
                    // never through this binding.
                    Binding bind = new Binding("Value");
                    bind.Source = compounder.GetCompounderValue(i);
                    if( Validate )
                        bind.ValidationRules.Add(new IntValidationRule(0, 255, true));
                    // The range rule is 0 to 255; the third argument's meaning belongs to
                    // IntValidationRule.
                    bind.Mode = BindingMode.OneWayToSource;
                    bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                    m_boxes[i].SetBinding(TextBox.TextProperty, bind);
                }

                // Pushes any Text set before the template existed into the new segments. The
                // handler is attached afterwards, so this initial split does not immediately write
                // Text back.
                SplitText(Text);
                compounder.PropertyChanged += compounder_PropertyChanged;
            }
            else
                m_boxes = null;
        }

        /// <summary>
        /// Rebuilds Text from the joined segments and strips every space, so "1 .2" becomes "1.2".
        /// </summary>
        private void compounder_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            StringCompounder compounder = sender as StringCompounder;
            if( e.PropertyName == "CompiledString" )
                Text = compounder.CompiledString.Replace(" ", "");
        }
        
        /// <summary>
        /// A flag to indicate if the underlying text box contains a valid IP address.
        /// </summary>
        public bool IsValid
        {
            // True when no segments exist. Otherwise every segment must be non-empty and free of
            // validation errors.
            get
            {
                if( null != m_boxes )
                {
                    foreach( TextBox box in m_boxes )
                    {
                        if( box.GetBindingExpression(TextBox.TextProperty).HasError ||
                            String.IsNullOrEmpty(box.Text))
                            return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Focus on the outer control is redirected to the first segment, so the outer text area
        /// never takes input while segments exist.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            if( m_boxes != null && m_boxes.Length > 0 && e.OriginalSource == this )
                m_boxes[0].Focus();
            else
                base.OnGotFocus(e);
        }

        #region IP1 Box
        private void IP1TextChanged(object sender, TextChangedEventArgs e)
        {
            e.Handled = HandleTextChanged(m_ip1Index);
        }

        private void IP1KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = HandleKeyDown(m_ip1Index, e.Key);
        }
        #endregion

        #region IP2 Box
        private void IP2TextChanged(object sender, TextChangedEventArgs e)
        {
            e.Handled = HandleTextChanged(m_ip2Index);
        }

        private void IP2KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = HandleKeyDown(m_ip2Index, e.Key);
        }
        #endregion

        #region IP3 Box
        private void IP3TextChanged(object sender, TextChangedEventArgs e)
        {
            e.Handled = HandleTextChanged(m_ip3Index);
        }

        private void IP3KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = HandleKeyDown(m_ip3Index, e.Key);
        }
        #endregion

        #region IP4 Box
        private void IP4KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = HandleKeyDown(m_ip4Index, e.Key);
        }
        #endregion

        #region Handlers
        /// <summary>
        /// Causes the insertion point to focus on the next available box if the textbox at given 
        /// index has focus and has valid text..
        /// </summary>
        /// <param name="index">The index to check for focus and valid text.</param>
        /// <returns>True if <paramref name="index"/> is pointing to the box with focus and 
        /// it has valid text, otherwise; false.</returns>
        private bool HandleTextChanged(int index)
        {
            // Auto-advance applies only to the segment the user is typing in. Text set in code
            // lands in unfocused segments and is ignored.
            int nextIndex = index + 1;
            if( m_boxes[index].IsFocused )
            {
                int val;
                string text = m_boxes[index].Text;
                // Three characters that parse as a whole number fill a segment, so "192" jumps to
                // the next one. The range is not checked here, so "999" also advances.
                if( text.Length >= 3 &&
                    Int32.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out val) &&
                    nextIndex < m_boxes.Length )
                {
                    m_boxes[nextIndex].Focus();
                    m_boxes[nextIndex].SelectAll();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Provides key handling for the boxes.
        /// </summary>
        /// <param name="index">The index of the box that sent the key event.</param>
        /// <param name="key">The key pressed.</param>
        /// <returns>True if the key event is handled appropriately, otherwise; false.</returns>
        /// <remarks>
        /// <para>The period key will move the insertion to the next available box.</para>
        /// <para>The Tab key will move the insertion the next available box if Shift is not held. If
        /// there is no available box with-in IPTextBox, the key event be passed to the base-most class.</para>
        /// <para>The Shift+Tab will move the insertion to the previously available box. If there is 
        /// no available box with-in IPTextBox, the key event be passed to the base-most class.</para>
        /// <para>The right/left keys will move the insertion to the next/previous box if the caret 
        /// is at the last/first character.</para>
        /// <para>The back or left keys will move the insertion to the previous box if the caret is 
        /// at the first character of the box.</para>
        /// </remarks>
        private bool HandleKeyDown(int index, Key key)
        {
            int previousIndex = index - 1;
            int nextIndex = index + 1;

            switch( key )
            {
                case Key.Tab:
                    // Shift+Tab at the first segment, or Tab at the last, returns false so normal
                    // tab navigation leaves the control.
                    if( (Keyboard.Modifiers & ModifierKeys.Shift) ==
                        ModifierKeys.Shift )
                    {
                        if( previousIndex < 0 )
                            return false;
                        m_boxes[previousIndex].Focus();
                        m_boxes[previousIndex].SelectAll();
                    }
                    else
                    {
                        if( nextIndex >= m_boxes.Length )
                            return false;
                        m_boxes[nextIndex].Focus();
                        m_boxes[nextIndex].SelectAll();
                    }
                    return true;
                case Key.Left:
                case Key.Back:
                    // Back at caret 0 only moves focus; the character before the boundary is not
                    // deleted. Returning false anywhere else lets the segment handle the key
                    // normally.
                    if( m_boxes[index].CaretIndex != 0 ||
                        previousIndex < 0)
                        return false;
                    m_boxes[previousIndex].Focus();
                    return true;
                case Key.Right:
                    if( m_boxes[index].CaretIndex >= m_boxes[index].Text.Length &&
                        nextIndex < m_boxes.Length )
                    {
                        m_boxes[nextIndex].Focus();
                        return true;
                    }
                    break;
                // A dot is always marked handled, so one is never typed into a segment. It moves
                // focus only when the current segment has text.
                case Key.Decimal:
                case Key.OemPeriod:
                    if( m_boxes[index].Text.Length > 0 &&
                        nextIndex < m_boxes.Length )
                    {
                        m_boxes[nextIndex].Focus();
                        m_boxes[nextIndex].SelectAll();
                    }
                    return true;
            }

            return false;
        }
        #endregion
    }
}
