/*
 * Wizard page for the automation-device branch. It lists the configured tag lists by name. When
 * one is chosen by Use or a double-click, it stores that name as the parent adapter wizard's
 * AdapterName and finishes that wizard. SetWizard fills the list and must run before the page is
 * used.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SELLELIN.valreNo.ConfigTool
{
  /// <summary>
  /// Interaction logic for AdapterPage_GetController.xaml
  /// </summary>
  public partial class AdapterPage_GetController : System.Windows.Controls.Page, IWizardPage
  {
    public const string TITLE = "Get Data Source";

    AdapterWizard m_parent;

    public AdapterPage_GetController()
    {
      InitializeComponent();
      Title = TITLE;
    }

    public void SetWizard( TaskWizard parent )
    {
      m_parent = parent as AdapterWizard;
      // Only an AdapterWizard has the AdapterName this page sets.
      if ( m_parent == null ) throw new System.NullReferenceException( "Parent wizard is not an adapter wizard!" );

      // The automation device tag lists, by the name the tag list pane opens.
      foreach ( var tagList in AppContainer.Config.TagLists )
        Adapter.Items.Add( new ListBoxItem { Content = tagList.Name } );
    }

    public string GetTitle()
    {
      return TITLE;
    }

    private void Close_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
    {
      m_parent.Stop();
    }

    private void Use_Click( object sender, RoutedEventArgs e )
    {
      Continue();
    }

    private void Adapter_MouseDoubleClick( object sender, MouseButtonEventArgs e )
    {
      Continue();
    }

    private bool Continue()
    {
      // With nothing selected the click is ignored and the page stays open; the handlers discard
      // the bool result.
      if ( Adapter.SelectedItem != null )
      {
        m_parent.AdapterName = ( Adapter.SelectedItem as ListBoxItem ).Content.ToString();
        m_parent.Finished();
        return true;
      }
      return false;
    }
  }
}
