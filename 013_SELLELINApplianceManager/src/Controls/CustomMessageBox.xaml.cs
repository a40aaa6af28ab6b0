/*
 * Fills a reusable in-page message box and reports which button closed it. Show sets the caption
 * and text, shows at most one of four icons, and binds buttonContainer to one tuple per button.
 * Each tuple holds the label, whether it matches the default result, a second flag, and the result
 * the button stands for. A click stores that result and raises Finished, so callers call Show,
 * wait for Finished, then read Result.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using SELLELIN.Tools;

namespace SELLELIN.ApplianceManager.Controls {
  /// <summary>
  /// Interaction logic for CustomMessageBox.xaml
  /// </summary>
  public partial class CustomMessageBox : UserControl
  {
    /// <summary>
    /// Show sets this to the default and a click overwrites it, so it holds the default until a
    /// button is pressed.
    /// </summary>
    public MessageBoxResult Result { get; private set; }
    public CustomMessageBox()
    {
      InitializeComponent();
    }

    public void Show(String caption, String message, MessageBoxImage image, MessageBoxButton buttons, MessageBoxResult defaultResult) {
      title.Text = caption;
      msgBox.Text = message;
      
      // All four icons are hidden first so a repeated Show on the same control never leaves an
      // earlier icon visible; None, or any value not matched below, shows no icon.
      infoImg.Visibility = Visibility.Hidden;
      questionImg.Visibility = Visibility.Hidden;
      errorImg.Visibility = Visibility.Hidden;
      warnImg.Visibility = Visibility.Hidden;
      switch (image)
      {
        case MessageBoxImage.None:
          break;
        case MessageBoxImage.Error:
          errorImg.Visibility = Visibility.Visible;
          break;
        case MessageBoxImage.Question:
          questionImg.Visibility = Visibility.Visible;
          break;
        case MessageBoxImage.Warning:
          warnImg.Visibility = Visibility.Visible;
          break;
        case MessageBoxImage.Information:
          infoImg.Visibility = Visibility.Visible;
          break;
      }

      List<Tuple<String, Boolean, Boolean, MessageBoxResult>> items = new List<Tuple<string,bool,bool,MessageBoxResult>>();
      // Assigned before any button exists, so Result already has an answer if the box is dismissed
      // without a click.
      Result = defaultResult;
       switch(buttons){
        case MessageBoxButton.OK:
          items.Add(new Tuple<String, Boolean, Boolean, MessageBoxResult>("OK", defaultResult == MessageBoxResult.OK,true, MessageBoxResult.OK));
          break;
        case MessageBoxButton.OKCancel:
          items.Add(new Tuple<String, Boolean, Boolean, MessageBoxResult>("OK", defaultResult == MessageBoxResult.OK,false, MessageBoxResult.OK));
          items.Add(new Tuple<String, Boolean, Boolean, MessageBoxResult>("Cancel", defaultResult == MessageBoxResult.Cancel,true, MessageBoxResult.Cancel));
          break;
        case MessageBoxButton.YesNo:
          // For YesNo the second flag follows the default: with default Yes it is true on Yes
          // only, and with any other default it is true on No only.
          items.Add(new Tuple<String, Boolean, Boolean, MessageBoxResult>("Yes", defaultResult == MessageBoxResult.Yes, defaultResult == MessageBoxResult.Yes, MessageBoxResult.Yes));
          items.Add(new Tuple<String, Boolean, Boolean, MessageBoxResult>("No", defaultResult == MessageBoxResult.No, defaultResult != MessageBoxResult.Yes, MessageBoxResult.No));
          break;
        case MessageBoxButton.YesNoCancel:
          items.Add(new Tuple<String, Boolean, Boolean, MessageBoxResult>("Yes", defaultResult == MessageBoxResult.Yes, false, MessageBoxResult.Yes));
          items.Add(new Tuple<String, Boolean, Boolean, MessageBoxResult>("No", defaultResult == MessageBoxResult.No, false, MessageBoxResult.No));
          items.Add(new Tuple<String, Boolean, Boolean, MessageBoxResult>("Cancel", defaultResult == MessageBoxResult.Cancel, true, MessageBoxResult.Cancel));
          break;
      }
      // A buttons value not matched above leaves the list empty, so no buttons appear.
      buttonContainer.ItemsSource = items;
    }
    private void Button_Click(object sender, RoutedEventArgs e){
      Button btn = sender as Button;
      // The cast needs the clicked button's Tag to hold a MessageBoxResult; a missing or different
      // Tag throws.
      Result = (MessageBoxResult)btn.Tag;
      Finished.Raise(this, EventArgs.Empty);
    }
    public event EventHandler Finished;
  }
}
