using System.Windows.Controls;

namespace SELLELIN.valreNo.InterfaceControls
{
    /// <summary>
    /// User name and password fields of the login dialog.
    /// </summary>
    public partial class LoginControl : UserControl
    {
        public LoginControl()
        {
            InitializeComponent();
        }

        public string Username
        {
            get { return username.Text; }
            set { username.Text = value; }
        }

        public string Password
        {
            get { return password.Password; }
            set { password.Password = value; }
        }
    }
}
