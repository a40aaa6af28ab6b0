/*
 * Status page control with a CustomContent slot. Setting the dependency property, from code or
 * through a binding, copies the new value into the customContainer element. A context-help command
 * handler opens help on the main window.
 */
using System.Windows;
using System.Windows.Controls;
using MvvmPearls.ViewModels;

namespace SELLELIN.AppliancePluginLibrary
{
  public partial class StatusScreen : UserControl
  {
    public static readonly System.Windows.DependencyProperty CustomContentProperty =
 System.Windows.DependencyProperty.Register("CustomContent", typeof(object), typeof(StatusScreen),
 new System.Windows.UIPropertyMetadata(null, OnCustomContentChanged));

    public StatusScreen()
    {
      this.InitializeComponent();
    }
    public object CustomContent
    {
      get { return GetValue(CustomContentProperty); }
      set { SetValue(CustomContentProperty, value); }
    }
    private static void OnCustomContentChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
    {
      StatusScreen control = depObj as StatusScreen;
      control.customContainer.Content = e.NewValue;
    }

    public void ContextHelp_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
    {
      // Passes the main window and the fixed help id 18.
      ServicesContainer.Help.ShowContextHelp(ServicesContainer.Main.GetMainWindow(), 18);
    }
  }
}
