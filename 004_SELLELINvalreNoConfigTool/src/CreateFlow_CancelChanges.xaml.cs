/*
 * Page shown when the new message path's edits are canceled. Close stops the parent wizard, and
 * Back returns one step through the parent's navigator. Both go through the parent stored by
 * SetWizard, so it must be called before either button is used.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SELLELIN.valreNo.ConfigTool
{
  /// <summary>
  /// Interaction logic for CreateFlow_CancelChanges.xaml
  /// </summary>
  public partial class CreateFlow_CancelChanges : System.Windows.Controls.Page, IWizardPage
  {
    public const string TITLE = "Data Flow Incomplete!";

    TaskWizard m_parent;

    public CreateFlow_CancelChanges()
    {
      InitializeComponent();
      Title = TITLE;
    }

    public void SetWizard( TaskWizard parent )
    {
      m_parent = parent;
    }

    public string GetTitle()
    {
      return TITLE;
    }

    private void Close_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
    {
      m_parent.Stop();
    }

    private void Back_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
    {
      m_parent.Navigator.GoBack();
    }
  }
}
