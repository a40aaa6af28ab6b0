/*
 * Edits one SMTP profile. The constructor binds the connection-details control's host, port,
 * username and password to same-named properties on the DataContext, sending every change to the
 * source at once and surfacing data errors. When loaded, the view focuses the host field and
 * selects its text. On DataContext change, it moves a validation callback from the old profile
 * view model's validation behavior to the new one. The callback reports an invalid port when the
 * inner port text box's binding holds an error.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SELLELIN.valreNo.InterfaceControls.ViewModels;
using SELLELIN.Tools.ViewModels;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.InterfaceControls.Views
{
    public partial class SMTPProfileView : UserControl
    {
        /// <summary>
        /// Creates a SMTP profile tab page, bound to a SMTPProfile
        /// </summary>

        public SMTPProfileView()
        {
            InitializeComponent();

            // The paths are relative, so these bindings resolve against whatever DataContext the
            // view currently has.
            Binding binding = new Binding("Host");
            binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            binding.ValidatesOnDataErrors = true;
            connect.SetBinding(ConnectionDetailsControl.HostProperty, binding);

            binding = new Binding("Port");
            binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            binding.ValidatesOnDataErrors = true;
            connect.SetBinding(ConnectionDetailsControl.PortProperty, binding);

            binding = new Binding("Username");
            binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            binding.ValidatesOnDataErrors = true;
            connect.SetBinding(ConnectionDetailsControl.UsernameProperty, binding);

            binding = new Binding("Password");
            binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            binding.ValidatesOnDataErrors = true;
            connect.SetBinding(ConnectionDetailsControl.PasswordProperty, binding);

            this.Loaded += new RoutedEventHandler(SMTPProfileView_Loaded);
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(SMTPProfileView_DataContextChanged);
        }

        void SMTPProfileView_Loaded(object sender, RoutedEventArgs e)
        {
            // Selecting all the host text lets the user type straight over the existing host.
            connect.host.Focus();
            connect.host.SelectAll();
        }

        void SMTPProfileView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            SMTPProfileVM vm = e.OldValue as SMTPProfileVM;
            if (vm != null)
            {
                // Unregistering the outgoing view model's callback stops it from consulting this
                // view after a swap.
                vm.ValidationBehavior.UnregisterValidation(ValidateBindings);
            }
            vm = e.NewValue as SMTPProfileVM;
            if (vm != null)
            {
                vm.ValidationBehavior.RegisterValidation(ValidateBindings);
            }
        }

        // Validates the view's bindings
        private string ValidateBindings(ViewModelBase vm)
        {
            // Checks the Text binding on the port TextBox inside the connection control. That
            // error lives in the view's binding rather than in a view model property.
            if (connect.port.GetBindingExpression(TextBox.TextProperty).HasError)
            {
                return "Port is invalid.";
            }

            // A null return means the check passed; any string is the error message handed back to
            // the validation behavior.
            return null;    // No error
        }
    }
}
