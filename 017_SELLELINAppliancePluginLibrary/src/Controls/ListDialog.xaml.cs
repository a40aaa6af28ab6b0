using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using SELLELIN.AppliancePluginLibrary.Overlays;


namespace SELLELIN.AppliancePluginLibrary.Controls
{
  /// <summary>
  /// Interaction logic for ListDialog.xaml
  /// </summary>
  public partial class ListDialog : UserControl, IOverlayContent
  {
    #region Constructor
    public ListDialog()
    {
      InitializeComponent();
    }
    #endregion //Constructor


    #region IOverlayContent Members

    public IOverlay Overlay { get; set; }

    #endregion //IOverlayContent Members


    #region Methods
    /// <summary>
    /// Set the title of the list
    /// </summary>
    /// <param name="title">List title</param>
    public void SetTitle(string title)
    {
      Title.Text = title;
    }

    /// <summary>
    /// Set the collection of selectable strings
    /// </summary>
    /// <param name="list">String collection</param>
    public void SetList(IEnumerable<string> list)
    {
      // Items are appended to whatever is already in the list, so calling this twice shows both
      // sets; nothing clears earlier entries.
      foreach (string item in list)
      {
        ListBox.Items.Add(item);
      }
    }

    /// <summary>
    /// Leaves SelectedValue unchanged; callers must check SelectOK rather than SelectedValue to
    /// tell a cancel from a pick.
    /// </summary>
    private void CancelSelection()
    {
      SelectOK = false;
      Overlay.Close(false);
    }

    private void CompleteSelection()
    {
      // Can be null when OK is pressed or a double-click lands with no item selected, yet SelectOK
      // is still set to true.
      SelectedValue = ListBox.SelectedValue as string;
      SelectOK = true;
      // Requires Overlay to have been assigned before the dialog is shown, otherwise this throws.
      Overlay.Close(false);
    }
    #endregion //Methods

    #region Properties

    /// <summary>
    /// Selected item from list (null if no item is selected)
    /// </summary>
    public string SelectedValue;

    /// <summary>
    /// Selection status
    /// </summary>
    public bool SelectOK;

    #endregion //Properties

    #region Event Handlers

    //========================================================

    /// <summary>
    /// Handle clicks on OK button
    /// </summary>
    /// <param name="sender">Button object</param>
    /// <param name="e">Event parameters</param>
    private void OKButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      CompleteSelection();
    }

    //========================================================
        
    /// <summary>
    /// Handle clicks on the Cancel button
    /// </summary>
    /// <param name="sender">Button object</param>
    /// <param name="e">Event parameters</param>
    private void CancelButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      CancelSelection();
    }

    //============================================================

    /// <summary>
    /// Handle list box double-click
    /// </summary>
    /// <param name="sender">Listbox</param>
    /// <param name="e">Event parameters</param>
    private void ListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      CompleteSelection();
    }
  
    /// <summary>
    /// Only Escape is handled; Enter does not confirm a selection.
    /// </summary>
    private void ListBox_KeyDown(object sender, KeyEventArgs e)
    {
      switch (e.Key)
      {
        case Key.Escape:
          CancelSelection();
          break;
      }
    }
    #endregion //Event Handlers
  }
}
