/*
 * Provides a popup for editing a map element's constant value. Setting Element loads the element's
 * name into the text box and copies its column and type, and Open centres the popup on a point
 * relative to a target. OK runs the validation callback given to the constructor, which may
 * rewrite the text and reports a DataType. Result and the bubbling EditsComplete event report how
 * the edit ended.
 */
using SELLELIN.valreNo.ConfigTool.Mapper.Services;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using SELLELIN.valreNo.EditModel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace SELLELIN.valreNo.ConfigTool.Popups
{
    public partial class ConstantBox : Popup
    {
        /// <summary>
        /// The text is passed by reference so the callback can normalise it. Returning true accepts
        /// the text and supplies its DataType; a thrown exception is also treated as a rejection,
        /// and its message is shown.
        /// </summary>
        public delegate bool ValidationCallback(ref string constVal, MapElementViewModel elem, out DataType type);
        private ValidationCallback validate;
        private MapElementViewModel m_elem;
        private string m_value;

        /// <summary>
        /// Null while the popup is open (reset in Popup_Opened), true after OK is accepted, and
        /// false after Cancel.
        /// </summary>
        public bool? Result { get; set; }

        /// <summary>
        /// Raised for both OK and Cancel, so handlers read Result to tell them apart.
        /// </summary>
        public static readonly RoutedEvent EditsCompleteEvent = EventManager.RegisterRoutedEvent("EditsComplete", RoutingStrategy.Bubble,
                                       typeof(RoutedEventHandler), typeof(ConstantBox));

        public event RoutedEventHandler EditsComplete
        {
            add { AddHandler(EditsCompleteEvent, value); }
            remove { RemoveHandler(EditsCompleteEvent, value); }
        }

        public ConstantBox(ValidationCallback mapValidater)
        {
            validate = mapValidater;
            InitializeComponent();
        }


        private void Popup_Opened(object sender, EventArgs e)
        {
            this.Result = null;
            // Queued at Input priority so that selecting and focusing the text run after the
            // Opened handler returns, not during it.
            this.TextBox.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(SetFocusToPopup));
        }

        private void SetFocusToPopup()
        {
            this.TextBox.SelectAll();
            this.TextBox.Focus();
        }

        public void Open(UIElement target,  Point pos)
        {
            this.Placement = PlacementMode.Relative;
            this.PlacementTarget = target;
            // Measuring with unbounded size yields the child's natural DesiredSize for centering:
            // pos (200,100) and a child of 80x30 give offsets 160 and 85.
            this.Child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            this.HorizontalOffset = pos.X - Child.DesiredSize.Width / 2;
            this.VerticalOffset = pos.Y - Child.DesiredSize.Height / 2;
            this.IsOpen = true;
        }

        public MapElementViewModel Element
        {
            get { return m_elem; }
            set 
            { 
                m_elem = value;
                // m_value holds the last accepted value, so pressing OK on unchanged text finishes
                // without validation.
                m_value = m_elem.Name;
                this.TextBox.Text = m_value;
                this.Column = m_elem.Column;
                this.Type = m_elem.Type;
            }
        }

        public string Value
        {
            get { return m_value; }
        }

        public MapColumn Column { get; set; }

        public IEnumerable<MapElementViewModel> Connections { get; private set; }

        public DataType Type { get; private set; }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            bool finished = false;
            try
            {
                // Keeps outside clicks from dismissing the popup while validation and any message
                // box run.
                this.StaysOpen = true;
                DataType type;
                string oldValue = TextBox.Text;
                // Unchanged text skips the callback, so Type stays as copied from the element.
                if (m_value == oldValue)
                {
                    finished = true;
                }
                else
                {
                    if (validate.Invoke(ref oldValue, m_elem, out type))
                    {
                        // Writes back the callback's possibly rewritten text.
                        TextBox.Text = oldValue;
                        m_value = oldValue;
                        this.Type = type;
                        finished = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // The popup is closed while the message box shows, then reopened below, and
                // because finished is false, focus returns to the text for correction.
                this.IsOpen = false;
                AppContainer.ShowMessageBox(ex.Message, "Validation Failed", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            this.IsOpen = true;
            if (finished == true)
            {
                this.IsOpen = false;
                this.Result = true;
                this.RaiseEvent(new RoutedEventArgs(EditsCompleteEvent, this));
            }
            else
            {
                // Restores outside-click dismissal after a rejected value.
                this.StaysOpen = false;
                SetFocusToPopup();
            }
        }

        /// <summary>
        /// Cancel leaves m_value and Type as they were.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.IsOpen = false;
            this.Result = false;
            this.RaiseEvent(new RoutedEventArgs(EditsCompleteEvent, this));
        }
    }
}
