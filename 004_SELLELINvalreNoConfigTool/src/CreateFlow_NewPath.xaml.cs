/*
 * Automatic path page of the flow wizard. On load it opens an editable message path pane beside
 * the wizard pane. Its three buttons fill that pane's source, map and destination fields from the
 * flow wizard's sub-wizards. A sub-wizard already marked Complete is used at once; otherwise it is
 * started and the page waits for its Completed event. The pane's apply and cancel events close the
 * pane and move to the completion or cancel page. SetWizard must run before Page_Loaded, which
 * reads the parent's DisplayPane.
 */
using SELLELIN.valreNo.ConfigTool.Content;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SELLELIN.valreNo.ConfigTool
{
  /// <summary>
  /// Automatic wizard - buttons to get config info
  /// </summary>
  public partial class CreateFlow_NewPath : System.Windows.Controls.Page, IWizardPage
  {
    public const string TITLE = "New Message Path";

    CreateFlowWizard m_parent;
    /// <summary>
    /// Content of the edit pane opened on load. The Setup methods write into it, and every exit
    /// path uses its Host to close the pane.
    /// </summary>
    MessagePathContent m_dlg;

    public CreateFlow_NewPath()
    {
      InitializeComponent();
      Title = TITLE;
    }

    private void Page_Loaded( object sender, RoutedEventArgs e )
    {
      //Create a new message path edit pane.
      SELLELIN.Controls.ViewPaneLibrary.ViewPane pane = AppContainer.layout.OpenNewMessagePathPane( EditModel.MessagePathType.UniDirectional );

      //Make the new edit pane next to the create pane.
      SELLELIN.Controls.ViewPaneLibrary.ViewPane createPane = m_parent.DisplayPane;
      pane.HorizontalAlignment = HorizontalAlignment.Right;
      // Right-aligning the pane and shifting it left by the wizard pane's width puts it beside
      // that pane. For example, a wizard pane 300 wide gives an XOffset of -300.
      pane.XOffset = -createPane.Width;
      pane.YOffset = 0;
      pane.Margin = createPane.Margin;

      //Dlg is what we will use to add stuff to our message path.
      EditDialog newDlg = pane.Content as EditDialog;
      // The wizard fills the pane's fields, so the pane must be editable.
      newDlg.ReadOnly = false;

      //Hooking up to the pane buttons.
      newDlg.ChangesApplied += editDlg_ChangesApplied;
      // Apply and cancel in the pane decide which page the wizard shows next.
      newDlg.ChangesCanceled += editDlg_ChangesCanceled;

      m_dlg = newDlg.EditableContent as MessagePathContent;
    }

    public void SetWizard( TaskWizard parent )
    {
      m_parent = parent as CreateFlowWizard;
      if ( m_parent == null ) throw new System.NullReferenceException( "CreateFlow_NewPath: Parent wizard is not a CreateFlowWizard object." );

      // Each label reads Add when its sub-wizard already holds a result and Select when it still
      // has to be run.
      if ( m_parent.SourceWizard.Complete )
        Source.Content = "Add Data Source";
      else
        Source.Content = "Select Data Source";

      if ( m_parent.MapWizard.Complete )
        Map.Content = "Add Data Map";
      else
        Map.Content = "Select Data Map";

      if ( m_parent.DestinationWizard.Complete )
        Destination.Content = "Add Data Destination";
      else
        Destination.Content = "Select Data Destination";
    }

    public string GetTitle()
    {
      return TITLE;
    }

    private void Source_Click( object sender, RoutedEventArgs e )
    {
      if ( m_parent.SourceWizard.Complete ) SetupSource();
      else
      {
        m_parent.SourceWizard.Start();
        // The handler removes itself when it fires, so each start leaves at most one subscription
        // and the setup runs once per completion.
        m_parent.SourceWizard.Completed += SourceWizard_Completed;
      }
    }
    private void SourceWizard_Completed( object sender, System.EventArgs e )
    {
      m_parent.SourceWizard.Completed -= SourceWizard_Completed;
      SetupSource();
    }

    private void SetupSource()
    {
      // Disabling the button keeps the source step from being repeated on this page.
      Source.IsEnabled = false;
    }

    private void Map_Click( object sender, RoutedEventArgs e )
    {
      if ( m_parent.MapWizard.Complete ) SetupMap();
      else
      {
        m_parent.MapWizard.Start();
        m_parent.MapWizard.Completed += MapWizard_Completed;
      }
    }

    private void MapWizard_Completed( object sender, System.EventArgs e )
    {
      m_parent.MapWizard.Completed -= MapWizard_Completed;
      SetupMap();
    }

    private void SetupMap()
    {
      // The map wizard's MapName becomes both the shown text and the path's map setting.
      m_dlg.map.Text = m_parent.MapWizard.MapName;
      m_dlg.MapPath = m_dlg.map.Text;

      Map.IsEnabled = false;
    }

    private void Destination_Click( object sender, RoutedEventArgs e )
    {
      if ( m_parent.DestinationWizard.Complete ) SetupDestination();
      else
      {
        m_parent.DestinationWizard.Start();
        m_parent.DestinationWizard.Completed += DestinationWizard_Completed;
      }
    }

    private void DestinationWizard_Completed( object sender, System.EventArgs e )
    {
      m_parent.DestinationWizard.Completed -= DestinationWizard_Completed;
      SetupDestination();
    }

    private void SetupDestination()
    {
      //Destination
      if ( m_parent.DestinationWizard.AdapterType == "Automation Devices" )
      {
        m_dlg.output.Text = "Automation";
        m_dlg.DestEndpointPath = m_dlg.output.Text;
      }
      else
      {
        m_dlg.output.Text = m_parent.DestinationWizard.AdapterName;
        m_dlg.DestEndpointPath = m_dlg.output.Text + @"\Main";
      }

      Destination.IsEnabled = false;
    }

    private void editDlg_ChangesApplied( object sender, System.EventArgs e )
    {
      // Both outcomes close the pane this page opened before moving to the next page.
      SELLELIN.valreNo.ConfigTool.Layout.PaneManager.ClosePane( m_dlg.Host );
      m_parent.Next( new CreateFlow_ApplyChanges() );
    }
    private void editDlg_ChangesCanceled( object sender, System.EventArgs e )
    {
      SELLELIN.valreNo.ConfigTool.Layout.PaneManager.ClosePane( m_dlg.Host );
      m_parent.Next( new CreateFlow_CancelChanges() );
    }

    private void Close_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
    {
      // Stopping the wizard also closes the edit pane opened on load.
      SELLELIN.valreNo.ConfigTool.Layout.PaneManager.ClosePane( m_dlg.Host );
      m_parent.Stop();
    }
  }
}
