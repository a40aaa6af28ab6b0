namespace SELLELIN.valreNo.ConfigTool
{
  /// <summary>
  /// Wizard used to create a new adapter
  /// </summary>
  public class AdapterWizard : PartialTaskWizard
  {
    /// <summary>
    /// True means the wizard gathers a data source; pages read it to switch their labels to
    /// destination wording.
    /// </summary>
    bool m_source = true;

    /// <summary>
    /// Stays null until a page stores the selected adapter.
    /// </summary>
    string m_adapterName = null;

    /// <summary>
    /// Gets the optional name of the adapter (if it is known ahead of time)
    /// </summary>
    public string AdapterName {
      get { return m_adapterName; }
      set { m_adapterName = value; }
    }

    /// <summary>
    /// Compared by exact text against "Automation Devices" to choose the next page and the endpoint
    /// path.
    /// </summary>
    string m_adapterType = null;

    /// <summary>
    /// Gets the optional type of the adapter (if it is known ahead of time)
    /// </summary>
    public string AdapterType
    {
      get { return m_adapterType; }
      set { m_adapterType = value; }
    }

    /// <summary>
    /// Gets / sets the adapter class name of the chosen type (Adapter.Type(), as the New menu names it)
    /// </summary>
    public string AdapterTypeName { get; set; }

    /// <summary>
    /// Gets / sets whether this if for a source or desination adapter tasks
    /// </summary>
    public bool Source {
      get { return m_source; }
      set { m_source = value; }
    }
  } 
}
