/*
 * Wizard page that asks which kind of adapter to use and hands the choice to the parent adapter
 * wizard. SetWizard must run before any handler, since every handler works through the stored
 * parent. A selection is read as a ListBoxItem: its Content becomes AdapterType and its Tag
 * becomes AdapterTypeName. The automation-device choice leads to the controller page, and every
 * other choice leads to the source page.
 */
using System.Windows;
using System.Windows.Controls;
using SELLELIN.valreNo.ConfigTool.Content;
using System.Windows.Input;
using SELLELIN.valreNo.EditModel;

namespace SELLELIN.valreNo.ConfigTool
{
  /// <summary>
  /// Interaction logic for AdapterPage_AdapterType.xaml
  /// </summary>
  public partial class AdapterPage_AdapterType : System.Windows.Controls.Page, IWizardPage
  {
    public const string TITLE = "Source Type";

    public const string DEST_TYPE_LABEL = "Where is your data going?";

    AdapterWizard m_parent;

    public AdapterPage_AdapterType()
    {
      InitializeComponent();
      Title = TITLE;
    }

    public void SetWizard( TaskWizard parent )
    {
      // Only an AdapterWizard carries the Source flag and adapter fields this page writes, so any
      // other wizard is refused here.
      m_parent = parent as AdapterWizard;
      if ( m_parent == null ) throw new System.NullReferenceException( "Parent wizard is not an adapter wizard!" );

      // A destination wizard gets the question reworded, and a source wizard keeps the default
      // text.
      if ( !m_parent.Source ) AdapterTypeLabel.Text = DEST_TYPE_LABEL;
    }

    public string GetTitle()
    {
      return TITLE;
    }

    private void Next_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
    {
      Continue();
    }

    private void Close_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
    {
      m_parent.Stop();
    }

    private void AdapterTypes_MouseDoubleClick( object sender, MouseButtonEventArgs e )
    {
      Continue();
    }

    private bool Continue()
    {
      if ( AdapterTypes.SelectedItem != null )
      {
        m_parent.AdapterType = ( AdapterTypes.SelectedValue as ListBoxItem ).Content as string;
        // The Tag holds the adapter class name, which the source page compares with each project
        // adapter's Type().
        m_parent.AdapterTypeName = ( AdapterTypes.SelectedValue as ListBoxItem ).Tag as string;
        // Automation devices are picked from the configured tag lists, so they skip the page of
        // project adapters.
        if ( m_parent.AdapterType != "Automation Devices" )  
          m_parent.Next( new AdapterPage_GetSource() );
        else
          m_parent.Next( new AdapterPage_GetController() );
        return true;
      }
      return false;
    }
  }
}
