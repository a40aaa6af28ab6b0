namespace SELLELIN.valreNo.ConfigTool
{
  /// <summary>
  /// Wizard to specify a map.
  /// </summary>
  public class DataFormatWizard : PartialTaskWizard
  {
    /// <summary>
    /// Stays null until a page stores the chosen map; CreateFlow_NewPath copies it into the path
    /// editor.
    /// </summary>
    string m_mapName;
    /// <summary>
    /// The source and destination wizards are passed in and exposed for the map pages, so they
    /// share the same instances as the path wizard.
    /// </summary>
    DataFromWizard m_source;
    DataToWizard m_destination;
    
    /// <summary>
    /// Create a DataFormatWizard.
    /// </summary>
    public DataFormatWizard( DataFromWizard source, DataToWizard destination )
    {
      m_source = source;
      m_destination = destination;
    }

    /// <summary>
    /// Start the DataFormatWizard.
    /// </summary>
    public override void Start()
    {
      // The base call has to run before the first page is shown.
      base.Start(); // this will disable clicking in the pane
      // Kept as m_start so the base wizard can track the first page of this run.
      DataFormat_GetMap start = new DataFormat_GetMap();
      m_start = start;
      Next( start );
    }

    /// <summary>
    /// Optional wizard specifying where the data is coming from.
    /// </summary>
    public DataFromWizard SourceWizard
    {
      get { return m_source; }
    }

    /// <summary>
    /// Optional wizard specifying where the data is going.
    /// </summary>
    public DataToWizard DestinationWizard
    {
      get { return m_destination; }
    }

    /// <summary>
    /// Name of the map.
    /// </summary>
    public string MapName
    {
      get { return m_mapName; }
      set { m_mapName = value; }
    }
  }
}
