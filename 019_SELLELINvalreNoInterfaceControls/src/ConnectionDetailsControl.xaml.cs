/*
 * A WPF control that edits connection details through two-way bindable dependency properties for
 * host, port, user name and password, plus a custom text field exposed through plain properties
 * and the CustomChanged event. The password field's value is kept in step with the Password
 * property by two handlers, and each writes only when the values differ, so they do not loop. The
 * visibility and enabled state of the fields are set from code. IsInvalidFields checks the host
 * only while its field is enabled, and the port only while its field is enabled and visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SELLELIN.valreNo.InterfaceControls
{
    /// <summary>
    /// Host, port and (optionally) user name and password of a connection, with one optional
    /// custom text field (for example a database name).
    /// </summary>
    public partial class ConnectionDetailsControl : UserControl
    {
        /// <summary>
        /// Raised with the new text of the custom field.
        /// </summary>
        public delegate void CustomPropertyChangedEventHandler(string newValue);

        public event CustomPropertyChangedEventHandler CustomChanged;

        /// <summary>
        /// BindsTwoWayByDefault makes bindings to these properties write edits back to the source
        /// without Mode=TwoWay in the markup.
        /// </summary>
        public static readonly DependencyProperty HostProperty = DependencyProperty.Register("Host", typeof(string),
            typeof(ConnectionDetailsControl), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty PortProperty = DependencyProperty.Register("Port", typeof(int),
            typeof(ConnectionDetailsControl), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty UsernameProperty = DependencyProperty.Register("Username", typeof(string),
            typeof(ConnectionDetailsControl), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Only Password has a change callback, which pushes new values into the password field.
        /// </summary>
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register("Password", typeof(string),
            typeof(ConnectionDetailsControl), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPasswordChanged));

        public ConnectionDetailsControl()
        {
            InitializeComponent();
        }

        public string Host
        {
            get { return (string)GetValue(HostProperty); }
            set { SetValue(HostProperty, value); }
        }

        public int Port
        {
            get { return (int)GetValue(PortProperty); }
            set { SetValue(PortProperty, value); }
        }

        public string Username
        {
            get { return (string)GetValue(UsernameProperty); }
            set { SetValue(UsernameProperty, value); }
        }

        public string Password
        {
            get { return (string)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        /// <summary>
        /// Shows or hides the user name and password fields.
        /// </summary>
        public bool ShowAuthentication
        {
            // The getter reads only the user name field; the setter gives all four elements the
            // same value, so the getter reflects all of them as long as nothing else changes them.
            get { return username.Visibility == Visibility.Visible; }
            set
            {
                Visibility v = value ? Visibility.Visible : Visibility.Collapsed;
                usernameLabel.Visibility = v;
                username.Visibility = v;
                passwordLabel.Visibility = v;
                password.Visibility = v;
            }
        }

        public bool ReadOnly
        {
            set
            {
                host.IsReadOnly = value;
                port.IsReadOnly = value;
                username.IsReadOnly = value;
                // The password field is disabled, while the other fields are made read-only.
                password.IsEnabled = !value;
            }
        }

        public string CustomLabel
        {
            get { return customLabel.Content as string; }
            set { customLabel.Content = value; }
        }

        public string CustomText
        {
            get { return custom.Text; }
            set { custom.Text = value; }
        }

        public bool showCustomField
        {
            get { return custom.Visibility == Visibility.Visible; }
            set
            {
                customLabel.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                // The field copies the label's new visibility, so this property always shows or
                // hides both together.
                custom.Visibility = customLabel.Visibility;
            }
        }

        public bool customFieldIsEnabled
        {
            get { return custom.IsEnabled; }
            set { custom.IsEnabled = value; }
        }

        public void enableHost(bool enable)
        {
            host.IsEnabled = enable;
        }

        public void enablePort(bool enable)
        {
            port.IsEnabled = enable;
        }

        public void hidePortField()
        {
            portLabel.Visibility = Visibility.Collapsed;
            port.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Checks host and port; the first faulty field gets the focus and the message.
        /// </summary>
        public bool IsInvalidFields(out string msg)
        {
            msg = null;
            // The host is checked first, so when both host and port are wrong, only the host
            // message is returned and the focus goes to the host field.
            if (host.IsEnabled && String.IsNullOrEmpty(Host))
            {
                msg = "Host is required.";
                host.Focus();
            }
            else if (port.IsEnabled && port.Visibility == Visibility.Visible &&
                (port.GetBindingExpression(TextBox.TextProperty).HasError || Port < 1 || Port > 65535))
            {
                // A binding error fails here as well as a number outside 1 to 65535. For example,
                // 0 or 70000 gives this message, and text such as abc leaves Port at its last
                // valid value but sets HasError.
                msg = "Port must be a number from 1 to 65535.";
                port.Focus();
            }
            // True means invalid; msg then holds the first problem found, and otherwise it is
            // null.
            return msg != null;
        }

        private static void OnPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ConnectionDetailsControl control = (ConnectionDetailsControl)d;
            // Comparing first avoids resetting the field when the change came from
            // password_PasswordChanged; a null new value clears the field.
            if (control.password.Password != (string)e.NewValue)
                control.password.Password = (string)e.NewValue ?? "";
        }

        private void password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Copies the typed text into the dependency property, which updates any two-way
            // binding; the comparison stops the change coming back from OnPasswordChanged from
            // being applied again.
            if (Password != password.Password)
                Password = password.Password;
        }

        private void custom_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Raised on every text change of the custom field, including changes made through
            // CustomText.
            if (CustomChanged != null) CustomChanged(custom.Text);
        }
    }
}
