using System.Windows;
using System.Windows.Controls;
using SELLELIN.Controls.ViewPaneLibrary;

namespace SELLELIN.valreNo.valreNoManager
{
    /// <summary>
    /// The "..." connection dialog: appliance address, user name and password. Connect raises
    /// ChangesAccepted and closes the pane; Cancel only closes it.
    /// </summary>
    public partial class ConnectBox : UserControl, IPaneContent
    {
        public static readonly RoutedEvent ChangesAcceptedEvent = EventManager.RegisterRoutedEvent(
            "ChangesAccepted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ConnectBox));

        public ConnectBox()
        {
            InitializeComponent();
            Loaded += (sender, e) => hostBox.Focus();
        }

        public event RoutedEventHandler ChangesAccepted
        {
            add { AddHandler(ChangesAcceptedEvent, value); }
            remove { RemoveHandler(ChangesAcceptedEvent, value); }
        }

        public ViewPane Host { get; set; }

        /// <summary>
        /// The text of the main window's connect box, shown for editing.
        /// </summary>
        public string ConnectionString
        {
            get { return hostBox.Text; }
            set { hostBox.Text = value; }
        }

        /// <summary>
        /// The appliance address as accepted.
        /// </summary>
        public string HostString
        {
            get { return hostBox.Text.Trim(); }
        }

        public string Username
        {
            get { return userBox.Text; }
            set { userBox.Text = value; }
        }

        public string Password
        {
            get { return passwordBox.Password; }
            set { passwordBox.Password = value; }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(ChangesAcceptedEvent, this));
            if (Host != null) Host.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            if (Host != null) Host.Close();
        }
    }
}
