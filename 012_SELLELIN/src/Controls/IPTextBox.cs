using SELLELIN.Tools;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace SELLELIN.Controls
{
	[TemplatePart(Name = "PART_IP1", Type = typeof(TextBox))]
	[TemplatePart(Name = "PART_IP2", Type = typeof(TextBox))]
	[TemplatePart(Name = "PART_IP3", Type = typeof(TextBox))]
	[TemplatePart(Name = "PART_IP4", Type = typeof(TextBox))]
	public class IPTextBox : TextBox
	{
		/// <summary>
		/// Defaults to true. When true, each box binding carries an IntValidation rule with bounds
		/// 0 and 255, and IsValid reads the result through the binding's HasError.
		/// </summary>
		public static readonly DependencyProperty ValidateProperty =
			DependencyProperty.Register("Validate", typeof(bool), typeof(IPTextBox), new FrameworkPropertyMetadata(true, OnValidateChanged));

		#region Dependency Properties
			public bool Validate
			{
				get { return (bool)GetValue(ValidateProperty); }
				set { SetValue(ValidateProperty, value); }
			}
		#endregion

		#region Dependency Property Callbacks

			/// <summary>
			/// Only acts once the control is loaded; before that, OnApplyTemplate reads Validate
			/// itself when it builds the bindings. Clearing before adding keeps at most one rule
			/// per binding however often the value is toggled.
			/// </summary>
			private static void OnValidateChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
			{
				IPTextBox target = obj as IPTextBox;
				if(target.IsLoaded)
				{
					if ((bool)args.NewValue)
					{
						for (int ii = 0; ii < target.m_boxes.Length; ii++)
						{
							// Edits the Binding already attached to the box in OnApplyTemplate
							// rather than building a new one, so the compounder source stays in
							// place.
							Binding binding = target.m_boxes[ii].GetBindingExpression(TextBox.TextProperty).ParentBinding;
							binding.ValidationRules.Clear();
							binding.ValidationRules.Add(new Tools.ValidationRules.IntValidation(0, 255, true));
						}
					}
					else
					{
						for (int ii = 0; ii < target.m_boxes.Length; ii++)
						{
							Binding binding = target.m_boxes[ii].GetBindingExpression(TextBox.TextProperty).ParentBinding;
							binding.ValidationRules.Clear();
						}
					}
				}
			}
		#endregion

        /// <summary>
        /// Text defaults to an empty string, binds two-way by default and routes every change to
        /// OnTextChanged. The default style key lets a theme supply the template that holds the
        /// PART_IP boxes.
        /// </summary>
        static IPTextBox()
        {
			TextProperty.OverrideMetadata(typeof(IPTextBox), new FrameworkPropertyMetadata("",
				FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextChanged));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IPTextBox), new FrameworkPropertyMetadata(typeof(IPTextBox)));
        }

        /// <summary>
        /// Fans a new Text value out to the boxes and picks which box to focus. focusOn stays -1,
        /// and focus is left alone, when Text is emptied or when the old and new values have
        /// different numbers of segments.
        /// </summary>
        static void OnTextChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            IPTextBox target = obj as IPTextBox;
            string newValue = args.NewValue as string;
            int focusOn = -1;
            if (!string.IsNullOrEmpty(newValue))
            {
                target.SplitText(args.NewValue as string);

                /*
                 * The TextChanged event will fire twice as we parse the text into the compounder strings.
                 * We don't need to grab the focus twice, so first analyze the change & give focus to the
                 * correct box.
                 */
                string[] oldValues = ((string)args.OldValue).Split('.');
                string[] newValues = ((string)args.NewValue).Split('.');
                if (oldValues.Length == newValues.Length)
                {
                    for (; focusOn < Math.Min(oldValues.Length, newValues.Length); focusOn++)
                    {
                        if (focusOn == -1)
                        {
                            focusOn = 0;
                        }
                        if (oldValues[focusOn] != newValues[focusOn])
                        {
                            break;
                        }
                    }
                }
            }
            else if (target.m_boxes != null)
            {
                for (int ii = 0; ii < target.m_boxes.Length; ii++)
                {
                    target.m_boxes[ii].Text = "";
                }
            }
            // A segment past the last box is held in the last box, so focus is capped at the last
            // box.
            if (focusOn > -1)
            {
                var focusTextBox = target.m_boxes != null ? target.m_boxes[Math.Min(focusOn, target.m_boxes.Length - 1)] : null;
                if (focusTextBox == null)
                {
                    return;
                }
                // Focusing the control first can route through OnGotFocus to the first box before
                // the chosen box takes focus. The caret index is read before and written back
                // after, so these focus moves leave the caret where it was in that box.
                int index = focusTextBox.CaretIndex;
                _ = target.Focus();
                _ = focusTextBox.Focus();
                focusTextBox.CaretIndex = index;
            }
        }

        /// <summary>
        /// Splits into at most m_boxes.Length pieces, so with four boxes "1.2.3.4.5" puts "4.5" in
        /// the last box. When there are fewer pieces than boxes, only the leading boxes are written
        /// and the rest keep their old text: "1.2" sets boxes 0 and 1 only. Does nothing before a
        /// template is applied.
        /// </summary>
        void SplitText(string text)
        {
            if (m_boxes != null)
            {
                string[] splitText = text.Split(new char[] { '.' }, m_boxes.Length);
                for (int ii = 0; ii < m_boxes.Length && ii < splitText.Length; ii++)
                {
                    m_boxes[ii].Text = splitText[ii];
                }
            }
        }

        /// <summary>
        /// Collects whichever of the four parts the template has, in order, and records each one's
        /// position in m_boxes. A missing part shifts later ones down, so without PART_IP2 the
        /// PART_IP3 box gets index 1. The fourth box gets key handling but no TextChanged handler;
        /// there is no later box that HandleTextChanged could advance to.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            List<TextBox> m_boxList = new List<TextBox>();
            int boxIndex = 0;

            TextBox box1 = Template.FindName("PART_IP1", this) as TextBox;
            if (box1 != null)
            {
                m_boxList.Add(box1);
                box1.TextChanged += IP1TextChanged;
                box1.PreviewKeyDown += IP1KeyDown;
                m_ip1Index = boxIndex;
                boxIndex++;
            }

            box1 = Template.FindName("PART_IP2", this) as TextBox;
            if (box1 != null)
            {
                m_boxList.Add(box1);
                box1.TextChanged += IP2TextChanged;
                box1.PreviewKeyDown += IP2KeyDown;
                m_ip2Index = boxIndex;
                boxIndex++;
            }

            box1 = Template.FindName("PART_IP3", this) as TextBox;
            if (box1 != null)
            {
                m_boxList.Add(box1);
                box1.TextChanged += IP3TextChanged;
                box1.PreviewKeyDown += IP3KeyDown;
                m_ip3Index = boxIndex;
                boxIndex++;
            }

            box1 = Template.FindName("PART_IP4", this) as TextBox;
            if (box1 != null)
            {
                m_boxList.Add(box1);
                box1.PreviewKeyDown += IP4KeyDown;
                m_ip4Index = boxIndex;
            }

            if (m_boxList.Count > 0)
            {
                m_boxes = m_boxList.ToArray();

                int ii;
                // One compounder value per box. Each box pushes its text into its value on every
                // keystroke (OneWayToSource with the PropertyChanged trigger), and nothing flows
                // from the value back into the box.
                StringCompounder compounder = new StringCompounder(m_boxes.Length);
                compounder.Spacer = ".";
                for (ii = 0; ii < m_boxes.Length; ii++)
                {
                    Binding boxBinding = new Binding("Value");
                    boxBinding.Source = compounder.GetCompounderValue(ii);
                    if (Validate)
                    {
                        boxBinding.ValidationRules.Add(new Tools.ValidationRules.IntValidation(0, 255, true));
                    }
                    boxBinding.Mode = BindingMode.OneWayToSource;
                    boxBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                    m_boxes[ii].SetBinding(TextProperty, boxBinding);
                }

                // The boxes are seeded from the current Text before subscribing, so compounder
                // changes caused by seeding don't write back into Text.
                SplitText(Text);
                compounder.PropertyChanged += Compounder_PropertyChanged;
            }
            else
            {
                // With no parts, m_boxes is null, which the null checks in OnTextChanged,
                // SplitText and IsValid test for.
                m_boxes = null;
            }
        }
		#region Event Handling
			/// <summary>
			/// Only CompiledString changes are used. Spaces are stripped before assigning Text, and
			/// that assignment in turn runs OnTextChanged.
			/// </summary>
			private void Compounder_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
			{
				var compounder = sender as StringCompounder;
				if(e.PropertyName == "CompiledString")
				{
					Text = compounder.CompiledString.Replace(" ", "");
				}
			}
		#endregion

		#region Event Handling

			/// <summary>
			/// False when any box is empty or its binding reports a validation error; true when
			/// there are no template boxes.
			/// </summary>
			public bool IsValid
			{
				get
				{
					if (m_boxes != null)
					{
						foreach (TextBox box in m_boxes)
						{
							if (box.GetBindingExpression(TextBox.TextProperty).HasError || string.IsNullOrEmpty(box.Text))
							{
								return false;
							}
						}
					}
					return true;
				}
			}
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            // Focus on the control itself goes straight to the first box; focus bubbling up from a
            // box stays there. This reads m_boxes.Length, so it expects the template to have
            // supplied at least one part.
            if (m_boxes.Length != 0 && e.OriginalSource == this)
            {
                _ = m_boxes[0].Focus();
            }
            else
            {
                base.OnGotFocus(e);
            }
        }

        /// <summary>
        /// Each handler forwards the box's position in m_boxes as recorded by OnApplyTemplate.
        /// Returning true marks the event handled.
        /// </summary>
        void IP1TextChanged(object sender, TextChangedEventArgs e)
        {
            e.Handled = HandleTextChanged(m_ip1Index);
        }
        void IP1KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = HandleKeyDown(m_ip1Index, e.Key);
        }
        void IP2TextChanged(object sender, TextChangedEventArgs e)
        {
            e.Handled = HandleTextChanged(m_ip2Index);
        }
        void IP2KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = HandleKeyDown(m_ip2Index, e.Key);
        }
        void IP3TextChanged(object sender, TextChangedEventArgs e)
        {
            e.Handled = HandleTextChanged(m_ip3Index);
        }
        void IP3KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = HandleKeyDown(m_ip3Index, e.Key);
        }
        void IP4KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = HandleKeyDown(m_ip4Index, e.Key);
        }
        /// <summary>
        /// Advances only while this box has keyboard focus, so text written into unfocused boxes by
        /// SplitText does not move focus. Three or more characters that parse as an integer move
        /// focus to the next box and select its text, so typing replaces it. For example, typing
        /// "192" in the first box jumps to the second. The last box never advances.
        /// </summary>
        bool HandleTextChanged(int index)
        {
            TextBox box = m_boxes[index];
            if (box.IsFocused)
            {
                string text = box.Text;
                if (text.Length >= 3)
                {
                    if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out _))
                    {
                        int nextIndex = index + 1;
                        if (nextIndex < m_boxes.Length)
                        {
                            _ = m_boxes[nextIndex].Focus();
                            m_boxes[nextIndex].SelectAll();
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Moves focus between boxes. Returning false lets the TextBox handle the key normally.
        /// </summary>
        bool HandleKeyDown(int index, Key key)
        {
            int prevIndex = index - 1;
            int nextIndex = index + 1;
            switch (key)
            {
                // A dot is always swallowed, so it never enters a box. It advances only when the
                // current box has text and is not the last one.
                case Key.Decimal:
                case Key.OemPeriod:
                    if (m_boxes[index].Text.Length > 0 && nextIndex < m_boxes.Length)
                    {
                        _ = m_boxes[nextIndex].Focus();
                        m_boxes[nextIndex].SelectAll();
                    }
                    return true;
                // Tab and Shift+Tab move between boxes. At the last or first box they fall through
                // and return false, so normal tab navigation leaves the control.
                case Key.Tab:
                    if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                    {
                        if (prevIndex >= 0)
                        {
                            _ = m_boxes[prevIndex].Focus();
                            m_boxes[prevIndex].SelectAll();
                            return true;
                        }
                    }
                    else
                    {
                        if (nextIndex < m_boxes.Length)
                        {
                            _ = m_boxes[nextIndex].Focus();
                            m_boxes[nextIndex].SelectAll();
                            return true;
                        }
                    }
                    break;
                // With the caret at the start, Backspace and Left jump to the previous box.
                // Because the key is marked handled, that backspace deletes nothing.
                case Key.Back:
                case Key.Left:
                    if (m_boxes[index].CaretIndex == 0 && prevIndex >= 0)
                    {
                        _ = m_boxes[prevIndex].Focus();
                        return true;
                    }
                    break;
                // With the caret at or past the end of the text, Right jumps to the next box.
                case Key.Right:
                    if (m_boxes[index].CaretIndex >= m_boxes[index].Text.Length && nextIndex < m_boxes.Length)
                    {
                        _ = m_boxes[nextIndex].Focus();
                        return true;
                    }
                    break;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Position in m_boxes of each template part, or -1 until OnApplyTemplate finds that part.
        /// </summary>
        int m_ip1Index = -1;
        int m_ip2Index = -1;
        int m_ip3Index = -1;
        int m_ip4Index = -1;

        TextBox[] m_boxes;

    }
}
