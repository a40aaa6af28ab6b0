/*
 * Code-behind for editing a single FTP profile. The constructor binds the
 * ConnectionDetailsControl's host, port, username and password to the same-named properties of the
 * inherited data context. On load it puts the cursor in the host box. While an FTPProfileVM is the
 * data context, it registers a check with the view model's validation behavior. The check reports
 * a port error whenever the binding on the inner port text box is in error.
 */
using System.Windows;
using System.Windows.Controls;
using SELLELIN.Tools.ViewModels;
using SELLELIN.valreNo.InterfaceControls.ViewModels;

namespace SELLELIN.valreNo.InterfaceControls.Views
{
    /// <summary>
    /// Interaction logic for FTPProfileView.xaml
    /// </summary>
    public partial class FTPProfileView : UserControl
    {
        public FTPProfileView()
        {
            InitializeComponent();

            // Each binding pushes changes to the source on every keystroke rather than on lost
            // focus. ValidatesOnDataErrors shows any error the source reports through
            // IDataErrorInfo against the control.
            var Bind = new System.Windows.Data.Binding("Host");
            Bind.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
            Bind.ValidatesOnDataErrors = true;
            connect.SetBinding(ConnectionDetailsControl.HostProperty, Bind);
            Bind = new System.Windows.Data.Binding("Port");
            Bind.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
            Bind.ValidatesOnDataErrors = true;
            connect.SetBinding(ConnectionDetailsControl.PortProperty, Bind);
            Bind = new System.Windows.Data.Binding("Username");
            Bind.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
            Bind.ValidatesOnDataErrors = true;
            connect.SetBinding(ConnectionDetailsControl.UsernameProperty, Bind);
            Bind = new System.Windows.Data.Binding("Password");
            Bind.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
            Bind.ValidatesOnDataErrors = true;
            connect.SetBinding(ConnectionDetailsControl.PasswordProperty, Bind);
            // Focus is set on Loaded because the inner text box cannot take focus before it is in
            // the visual tree.
            this.Loaded += FTPProfileView_Loaded;
            this.DataContextChanged += FTPProfileView_DataContextChanged;
        }

        /// <summary>
        /// Set focus on first control.
        /// </summary>
        private void FTPProfileView_Loaded(object sender, RoutedEventArgs e)
        {
            connect.host.Focus();
            connect.host.SelectAll();
        }

        private void FTPProfileView_DataContextChanged(
            object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unregistering from the old view model stops it from calling back into this view
            // after the context moves on.
            if (e.OldValue is FTPProfileVM vmOld)
                vmOld.ValidationBehavior.UnregisterValidation(ValidateBindings);
            if (e.NewValue is FTPProfileVM vmNew)
                vmNew.ValidationBehavior.RegisterValidation(ValidateBindings);
        }

        /// <summary>
        /// Returns the error text when the port box's binding holds an error, so the view model can
        /// refuse to proceed; null means no error.
        /// </summary>
        private string? ValidateBindings(ViewModelBase vm)
        {
            if (this.connect.port.GetBindingExpression(TextBox.TextProperty).HasError)
                return "Port is invalid.";
            return (string?)null; // Returning null indicates no error.
        }
    }
}
