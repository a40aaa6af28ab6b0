/*
 * Single text-entry control shown as overlay content that records whether the user accepted or
 * cancelled. OK, Cancel, Return and Escape all end in one of two handlers, which set the result
 * and close the overlay if one is attached, so callers read ChangesAccepted and TextBody
 * afterwards. On load the text box is focused with its text selected, and the Description line
 * appears only when it has text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MvvmPearls.Metadata;
using SELLELIN.AppliancePluginLibrary.Overlays;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents
{
  /// <summary>
  /// Interaction logic for TextBoxControl.xaml
  /// </summary>
  public partial class TextBoxControl : UserControl, IOverlayContent
  {
    /// <summary>
    /// Stays null until OK or Cancel runs; true means accepted and false means cancelled.
    /// </summary>
    bool? m_result = null;

    public TextBoxControl()
    {
      InitializeComponent();
    }

    public bool? ChangesAccepted
    {
      get { return m_result; }
    }

    public string TextBody
    {
      get { return text.Text; }
      set { text.Text = value; }
    }

    #region IOverlayContent Members

    public SELLELIN.AppliancePluginLibrary.Overlays.IOverlay Overlay
    {
      get;
      set;
    }

    #endregion

    private void OKButton_Click(object sender, RoutedEventArgs e)
    {
      m_result = true;
      if (Overlay != null)
        Overlay.Close(false);
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
      m_result = false;
      if (Overlay != null)
        Overlay.Close(false);
    }

    /// <summary>
    /// Return and Escape reuse the button handlers and mark the key handled so it goes no further;
    /// other keys go to the control's OnKeyDown.
    /// </summary>
    private void text_KeyDown(object sender, KeyEventArgs e)
    {
      switch (e.Key)
      {
        case Key.Return:
          OKButton_Click(sender, e);
          e.Handled = true;
          break;
        case Key.Escape:
          CancelButton_Click(sender, e);
          e.Handled = true;
          break;
        default:
          base.OnKeyDown(e);
          break;
      }
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
      text.Focus();
      text.SelectAll();
    }

    public string Description
    {
        get { return (string)GetValue(DescriptionProperty); }
        set { SetValue(DescriptionProperty, value); }
    }

    public static readonly DependencyProperty DescriptionProperty =
        DependencyProperty.Register("Description", typeof(string), typeof(TextBoxControl),
            new UIPropertyMetadata(null, OnDescriptionChanged));

    private static void OnDescriptionChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
    {
        TextBoxControl control = depObj as TextBoxControl;
        string value = e.NewValue as string;

        control.description.Text = value;
        control.description.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// Write-only: true turns off AcceptsReturn so Return no longer inserts a new line in the text
    /// box, and false turns it back on.
    /// </summary>
    public bool InterpretReturnAsOk
    {
      set
      {
        if (value)
          text.AcceptsReturn = false;
        else
          text.AcceptsReturn = true;
      }
    }
  }
}
