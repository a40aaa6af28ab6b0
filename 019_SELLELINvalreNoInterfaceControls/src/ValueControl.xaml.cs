/*
 * A pane that asks for one text value, showing a caption and OK and Cancel buttons. OK first
 * passes the entered text to the optional Validate callback. If that returns a non-empty message,
 * ValidationFailed is raised and the pane stays open. Otherwise Result becomes true, Completed
 * fires and the hosting pane closes. Cancel sets Result to false, raises Completed and closes, so
 * Result stays null until one of the buttons is pressed.
 */
using System.Windows;
using SELLELIN.Controls.ViewPaneLibrary;
using System;
using System.Windows.Controls;
namespace SELLELIN.valreNo.InterfaceControls
{
    /// <summary>
    /// Interaction logic for ValueControl.xaml
    /// </summary>
    public partial class ValueControl : UserControl, IPaneContent
    {
        /// <summary>
        /// The pane showing this control; both buttons close it when it is set.
        /// </summary>
        public ViewPane Host { get; set; } = default!;

        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register("Label", typeof(string), typeof(ValueControl), new UIPropertyMetadata("Value: ", OnLabelChanged));

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }


        /// <summary>
        /// Property-changed callbacks do not run for the registered default, so "Value: " only
        /// matters once Label is read; setting Label to "Name" writes "Name: " into the label
        /// TextBlock.
        /// </summary>
        static void OnLabelChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var label = obj as ValueControl;
            label.label.Text = string.Format("{0}: ", e.NewValue);
        }

        /// <summary>
        /// Completed fires for both OK and Cancel; handlers read Result to tell them apart.
        /// </summary>
        public event Action<object>? Completed;
        public event Action<object, string>? ValidationFailed;

        public ValueControl()
        {
            InitializeComponent();
            Loaded += ValueControl_Loaded;
            Result = null;
        }

        void ValueControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Selecting the prefilled text means the first keystroke replaces it.
            value.Focus();
            value.SelectAll();
        }

        public bool? Result { get; set; }

        public string Value { get => value.Text; set => this.value.Text = value; }

        /// <summary>
        /// Returns null or empty when the text is acceptable; any other string is the error message
        /// passed to ValidationFailed.
        /// </summary>
        public Func<string, string>? Validate { get; set; }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (Validate != null)
            {
                var result = Validate(value.Text);
                if (!string.IsNullOrEmpty(result))
                {
                    if (ValidationFailed != null)
                        ValidationFailed(this, result);
                    // Leaves Result unchanged and the pane open so the user can correct the value.
                    return;
                }
            }

            // Result is set before Completed fires so handlers can read the outcome.
            Result = true;

            if (Completed != null)
                Completed(this);

            if (Host != null)
                Host.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Result = false;

            if (Completed != null)
                Completed(this);

            if (Host != null)
                Host.Close();
        }
    }
}
