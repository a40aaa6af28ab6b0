using System.Text;
using System.Collections.Generic;
using SELLELIN.valreNo.EditModel.Adapters;

namespace SELLELIN.valreNo.EditModel
{
  /// <summary>
  /// Class to hold Config Object and Client Specified Errors Strings To be Displayed in NeedsEdit Window
  /// <see cref="NeedsEdit"/>
  /// <seealso cref="ClientSpecifiedErrors"/>
  /// </summary>
  public class NeedsEditInfo
  {
    #region Member Variables

    private ConfigObject m_object;
    private List<string> m_errorStrings;

    #endregion

    #region Get/Set Methods

    /// <summary>
    /// Get/Set Config Object.
    /// </summary>
    public ConfigObject Object
    {
      get { return m_object; }
      set { m_object = value; }
    }

    /// <summary>
    /// Get/Set ErrorStrings List.
    /// </summary>
    public List<string> ErrorStrings
    {
      get { return m_errorStrings; }
      set { m_errorStrings = value; }
    }

    /// <summary>
    /// Takes list of strings in Error strings and combines them to display in GUI
    /// </summary>
    public string displayErrorStrings
    {
      // Joins the errors with newlines and drops the trailing one. An empty list gives an empty
      // string, and a null list throws.
      get
      {
        StringBuilder builder = new StringBuilder();
        foreach (string s in ErrorStrings)
        {
          builder.Append(s);
          builder.Append('\n');
        }
        // Removes last \n character.
        if (builder.Length > 0)
          builder.Remove(builder.Length - 1, 1);
        return builder.ToString();
      }
    }
    #endregion

    #region Constructors

    /// <summary>
    /// Default Constructor
    /// </summary>
    public NeedsEditInfo()
      : this(null, "")
    { }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="ErrorObject">ConfigObject that has error.</param>
    /// <param name="error">Error String for Configobject.</param>
    public NeedsEditInfo(ConfigObject ErrorObject, string error)
    {
      m_object = ErrorObject;
      m_errorStrings = new List<string>();
      m_errorStrings.Add(error);
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="ErrorObject">ConfigObject that has error.</param>
    /// <param name="errorStrings">list of string of errors in Configobject</param>
    public NeedsEditInfo(ConfigObject ErrorObject, List<string> errorStrings)
    {
      m_object = ErrorObject;
      // Keeps the caller's list itself, so later changes to that list show up here too.
      m_errorStrings = errorStrings;
    }
    #endregion

    /// <summary>
    /// Function to add an error string to ErrorStirng list.
    /// </summary>
    /// <param name="error">string of error to be added.</param>
    /// <returns>true if sucessful</returns>
    public bool addErrorString(string error)
    {
      // Makes sure not to add duplicate errors
      foreach (string s in m_errorStrings)
      {
        if (error == s) return false;
      }
      m_errorStrings.Add(error);
      return true;
    }

    /// <summary>
    /// Find NeedEditInfo definition in a list of NeedEditInfo that matches this, and returns it if found
    /// </summary>
    /// <param name="needsEditList">List to search in</param>
    /// <returns>NeedsEditInfo object if found in the List that exactly matches this, null if not found</returns>
    public NeedsEditInfo FindIn(List<NeedsEditInfo> needsEditList)
    {
      foreach (var item in needsEditList)
      {
        if (isEqualTo(item))
        {
          return item;
        }
      }
      return null;
    }

    /// <summary>
    /// Compare the path and reference file for Map/Trigger/MessagePath
    /// </summary>
    /// <param name="obj">NeedsEditInfo to compare to</param>
    /// <returns>true if EQ</returns>
    public bool isEqualTo(NeedsEditInfo obj)
    {
      // handle Map first
      if (Object is Map && obj.Object is Map)
      {
        return (Object as Map).Path == (obj.Object as Map).Path;
      }

      if (Object is Trigger && obj.Object is Trigger)
      {
        return (Object as Trigger).Path == (obj.Object as Trigger).Path;
      }

      if (Object is MessagePath && obj.Object is MessagePath)
      {
        return (Object as MessagePath).Path == (obj.Object as MessagePath).Path;
      }

      if (Object is Endpoint && obj.Object is Endpoint)
      {
        return (Object as Endpoint).Path == (obj.Object as Endpoint).Path;
      }
      return false;
    }

    /// <summary>
    /// Compare if this.Object matches a Config Object for a Config Path
    /// cfgObjPath is one of the Control Status fields, hostnames endpoint
    /// port, IO, for connections, the filename, notification Envelope, notification
    /// Text, parese data from or to a map, for maps, and the Node information, and,
    /// the hostname, filename, IO direction for Messages
    /// </summary>
    /// <param name="obj">ConfigObject to compare to</param>
    /// <param name="cfgObjPath">string representing the field within the Config Object</param>
    /// <returns>true if matches</returns>
    public bool isEqualTo(ConfigObject obj, string cfgObjPath)
    {
      // ControlStatus matches any ControlStatus regardless of cfgObjPath.
      if (Object is ControlStatus)
      {
        if (obj is ControlStatus) return true;
        return false;
      }

      if (Object is Endpoint)
      {
        if (obj is Endpoint)
        {
          return (Object as Endpoint).Path == cfgObjPath;
        }
        return false;
      }

      if (Object is Trigger)
      {
        if (obj is Trigger)
        {
          return (Object as Trigger).Path == cfgObjPath;
        }
        return false;
      }

      if (Object is Map)
      {
        if (obj is Map)
        {
          return (Object as Map).Path == cfgObjPath;
        }
        return false;
      }

      // Here both objects are tested in one condition, unlike the checks above, but the result is
      // the same: false when the kinds differ.
      if (Object is MessagePath && obj is MessagePath)
      {
        return (Object as MessagePath).Path == cfgObjPath;
      }
      return false;
    }
  }
}
