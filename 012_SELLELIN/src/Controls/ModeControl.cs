/*
 * A templated control that acts as a single run/stop button. Releasing the mouse after pressing it
 * raises RunClicked when ShowingRun is true, or StopClicked otherwise. The control never changes
 * ShowingRun itself, so the owner must flip it to switch modes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SELLELIN.Controls {
  public class ModeControl : Control {
    public static readonly DependencyProperty ShowingRunProperty = 
      DependencyProperty.Register("ShowingRun", typeof(bool), typeof(ModeControl),
                                  new FrameworkPropertyMetadata(true));
    public bool ShowingRun {
      get { return (bool)GetValue(ShowingRunProperty); }
      set { SetValue(ShowingRunProperty, value); }
    }

    public static readonly RoutedEvent StopClickedEvent =
      EventManager.RegisterRoutedEvent("StopClicked", RoutingStrategy.Bubble,
                                       typeof(RoutedEventHandler), typeof(ModeControl));
    public event RoutedEventHandler StopClicked {
      add { AddHandler(StopClickedEvent, value); }
      remove { RemoveHandler(StopClickedEvent, value); }
    }

    public static readonly RoutedEvent RunClickedEvent =
      EventManager.RegisterRoutedEvent("RunClicked", RoutingStrategy.Bubble,
                                       typeof(RoutedEventHandler), typeof(ModeControl));
    public event RoutedEventHandler RunClicked {
      add { AddHandler(RunClickedEvent, value); }
      remove { RemoveHandler(RunClickedEvent, value); }
    }

    static ModeControl() {
      // Points the default style key at this type so the theme's style and template for
      // ModeControl are used.
      FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
          typeof(ModeControl), new FrameworkPropertyMetadata(typeof(ModeControl)));
    }

    /// <summary>
    /// Set by a press over the control and cleared when the pointer leaves. A click is raised only
    /// when the press started here and the pointer stayed over the control.
    /// </summary>
    bool m_mouseDown;
    protected override void OnMouseDown(MouseButtonEventArgs e) {
      m_mouseDown = true;
      base.OnMouseDown(e);
    }

    protected override void OnMouseLeave(MouseEventArgs e) {
      m_mouseDown = false;
    }

    protected override void OnMouseUp(MouseButtonEventArgs e) {
      if (m_mouseDown) {
        if (ShowingRun) {
          RaiseEvent(new RoutedEventArgs(RunClickedEvent, this));
        } else {
          RaiseEvent(new RoutedEventArgs(StopClickedEvent, this));
        }
      }
      base.OnMouseUp(e);
    }
  }
}
