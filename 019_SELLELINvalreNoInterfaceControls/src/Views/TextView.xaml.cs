using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using SELLELIN.Tools.ViewModels;
using SELLELIN.valreNo.InterfaceControls.ViewModels;

namespace SELLELIN.valreNo.InterfaceControls.Views
{
    /// <summary>
    /// Interaction logic for TextView.xaml
    /// </summary>

    public partial class TextView : UserControl
    {
        /// <summary>
        /// Creates the control.
        /// </summary>

        public TextView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Accessor for the ViewModel on the DataContext
        /// </summary>
        private TextViewModel ViewModel
        {
            get
            {
                return this.DataContext as TextViewModel;
            }
        }

        /// <summary>
        /// Handler for keyboard events in the text box control
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        void text_KeyDown(object sender, KeyEventArgs e)
        {
            // Assumes the DataContext is a TextViewModel; any other context makes viewModel null
            // and Return or Escape throws.
            ViewModelBase viewModel = ViewModel;
            switch (e.Key)
            {
                case Key.Return:
                    // Return commits the edit and is marked handled so no other element also acts
                    // on the key.
                    viewModel.EditBehavior.ApplyChanges(); 
                    e.Handled = true;
                    break;

                case Key.Escape:
                    // Escape discards the edit and is handled so it does not reach other handlers.
                    viewModel.EditBehavior.CancelChanges();  
                    e.Handled = true;
                    break;

                default:
                    // Other keys pass to the control's own handling.
                    base.OnKeyDown(e);
                    break;
            }
        }
    }
}
