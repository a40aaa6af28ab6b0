/*
 * Wizard page that lists the open project's adapters whose Type() matches the type picked on the
 * previous page. From here the user either reuses one of them or goes on to define a new one.
 * Choosing an existing adapter stores its name on the parent AdapterWizard and finishes that
 * wizard. Create moves to the describe page unless the adapter limit is reached. SetWizard fills
 * the list, so it must run before the page is used.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELLELIN.valreNo.EditModel;

namespace SELLELIN.valreNo.ConfigTool
{
  /// <summary>
  /// Interaction logic for AdapterPage_GetSource.xaml
  /// </summary>
  public partial class AdapterPage_GetSource : System.Windows.Controls.Page, IWizardPage
  {
    public const string TITLE = "Get Data Source";

    public const string ADAPTERS_LABEL = "The following destinations have already been defined:";

    AdapterWizard m_parent;

    public AdapterPage_GetSource()
    {
      InitializeComponent();
      Title = TITLE;
    }

    public void SetWizard( TaskWizard parent )
    {
      m_parent = parent as AdapterWizard;
      if ( m_parent == null ) throw new System.NullReferenceException( "Parent wizard is not an adapter wizard!" );

      // Destination wizards get a label that speaks of destinations.
      if ( !m_parent.Source ) DefinedAdapters.Text = ADAPTERS_LABEL;

      // The adapters of the chosen type in the open project, by name.
      foreach ( var adapter in AppContainer.Project.Adapters )
        if ( adapter.Type() == m_parent.AdapterTypeName ) Adapter.Items.Add( new ListBoxItem { Content = adapter.Name } );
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

    private void Create_Click( object sender, RoutedEventArgs e )
    {
      // When the limit check reports true, the wizard stays on this page.
      if ( AppContainer.MaxAdapterLimitReached( null, "create" ) ) return;
      m_parent.Next( new AdapterPage_DescribeAdapter() );
    }

    private void Adapter_MouseDoubleClick( object sender, MouseButtonEventArgs e )
    {
      Continue();
    }

    private bool Continue()
    {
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
