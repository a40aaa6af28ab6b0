/*
 * Page with directions for building a message path by hand, reached from the path-choice page.
 * Nothing is written to the wizard here: Close stops the parent wizard and Back returns one step
 * through the parent's navigator.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SELLELIN.valreNo.ConfigTool
{
  /// <summary>
  /// Interaction logic for CreateFlow_ManualDirections.xaml
  /// </summary>
  public partial class CreateFlow_ManualDirections : System.Windows.Controls.Page, IWizardPage
  {
    public const string TITLE = "Manual Path Creation";

    TaskWizard m_parent;

    public CreateFlow_ManualDirections()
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

    private void Additional_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
    {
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
