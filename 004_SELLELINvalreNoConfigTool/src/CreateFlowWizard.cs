namespace SELLELIN.valreNo.ConfigTool
{  
  /// <summary>
  /// Wizard used to create a new data flow.
  /// </summary>
  public class CreateFlowWizard : TaskWizard
  {
    /// <summary>
    /// The three part wizards are handed in rather than created here, so their Complete state and
    /// chosen values outlive this wizard.
    /// </summary>
    DataFromWizard m_sourceWiz;
    DataFormatWizard m_mapWiz;
    DataToWizard m_destWiz;

    /// <summary>
    /// Create a new CreateFlowWizard.
    /// </summary>
    public CreateFlowWizard( DataFromWizard sourceWiz, DataFormatWizard mapWiz, DataToWizard destWiz )
    {
      m_sourceWiz = sourceWiz;
      m_mapWiz = mapWiz;
      m_destWiz = destWiz;
    }

    /// <summary>
    /// Start the Create Path wizard.
    /// </summary>
    public override void Start()
    {
      // The base call has to run before the first page is shown.
      base.Start(); // this will disable clicking in the pane
      // Kept as m_start so the base wizard can track the first page of this run.
      CreateFlow_CreatePath start = new CreateFlow_CreatePath();
      m_start = start;
      Next( start );
    }

    /// <summary>
    /// Close the wizard.
    /// </summary>
    public override void Finished()
    {
      base.Finished();
      // Clearing Complete on all three makes the next path run ask for a source, map and
      // destination again instead of reusing them.
      SourceWizard.Complete = false;
      MapWizard.Complete = false;
      DestinationWizard.Complete = false;
    }

    /// <summary>
    /// Optional data on the source of data.
    /// </summary>
    public DataFromWizard SourceWizard
    {
      get { return m_sourceWiz; }
    }

    /// <summary>
    /// Optional data on how to map.
    /// </summary>
    public DataFormatWizard MapWizard
    {
      get { return m_mapWiz; }
    }

    /// <summary>
    /// Optional data on where data is going.
    /// </summary>
    public DataToWizard DestinationWizard
    {
      get { return m_destWiz; }
    }
  }
}
