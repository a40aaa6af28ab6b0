/*
 * First page of the flow wizard, where the user picks between manual directions and the automatic
 * new-path page. The automatic route is refused while the message path limit is reached, which
 * leaves the user on this page. The manual route has no such check.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SELLELIN.valreNo.ConfigTool
{
  /// <summary>
  /// Create path for manual or automatic wizards
  /// </summary>
  public partial class CreateFlow_CreatePath : System.Windows.Controls.Page, IWizardPage
  {
    public const string TITLE = "Create a Message Path";

    TaskWizard m_parent;

    public CreateFlow_CreatePath()
    {
      InitializeComponent();
      Title = TITLE;
    }

    public void SetWizard( TaskWizard parent )
    {
      m_parent = parent;
    }

    // this returns the title
    public string GetTitle()
    {
      return TITLE;
    }

    private void Close_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
    {
      m_parent.Stop();
    }

    private void Manual_Click( object sender, RoutedEventArgs e )
    {
      m_parent.Next( new CreateFlow_ManualDirections() );
    }

    private void Auto_Click( object sender, RoutedEventArgs e )
    {
      if ( AppContainer.MaxPathLimitReached() ) return;
      m_parent.Next( new CreateFlow_NewPath() );
    }
  }
}
