/*
 * Shows the progress of an IOperation inside an overlay and closes that overlay when the operation
 * finishes, is cancelled or faults, optionally showing a success or error message box first. The
 * static Open helpers create the control with its Operation already set and then attach it to a
 * modal or plain overlay manager. Assigning Overlay is the step that subscribes to the operation's
 * events and sets m_open, so Operation must be set before Overlay. m_open means the control is
 * subscribed and waiting for the operation to end. m_hidden records that the overlay was closed,
 * which suppresses the end message.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELLELIN.AppliancePluginLibrary.Overlays;
using SELLELIN.Tools;
using SELLELIN.Tools.Tasking;
using SELLELIN.Tools.DataStructures;
using MvvmPearls.Commands;
using MvvmPearls.Threading;


namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Controls
{
  /// <summary>
  /// Control displaying the progress of a background operation
  /// </summary>
  public class BackgroundTaskControl : Control, IOverlayContent
  {
    #region Dependency properties

    /// <summary>
    /// Changes go through OnOperationChanged, which moves the event subscriptions to the new
    /// operation only while the control is open.
    /// </summary>
    public static readonly DependencyProperty OperationProperty =
      DependencyProperty.Register(
        "Operation",
        typeof(IOperation),
        typeof(BackgroundTaskControl),
        new UIPropertyMetadata(null, OnOperationChanged));

    /// <summary>
    /// Read-only registration, so only this control can assign HideCommand, through its private
    /// setter.
    /// </summary>
    public static readonly DependencyPropertyKey HideCommandPropertyKey =
      DependencyProperty.RegisterReadOnly(
        "HideCommand",  
        typeof(ICommand),  
        typeof(BackgroundTaskControl),  
        new UIPropertyMetadata(null));

    public static readonly DependencyProperty HideCommandProperty =
      HideCommandPropertyKey.DependencyProperty;

    public static readonly DependencyPropertyKey CancelCommandPropertyKey =
      DependencyProperty.RegisterReadOnly(
        "CancelCommand",
        typeof(ICommand),
        typeof(BackgroundTaskControl),
        new UIPropertyMetadata(null));

    public static readonly DependencyProperty CancelCommandProperty =
      CancelCommandPropertyKey.DependencyProperty;

    #endregion //Dependency properties

    #region Routed events

    /// <summary>
    /// Bubbling event raised by Hide, so an ancestor element can react even when no overlay is
    /// attached.
    /// </summary>
    public static readonly RoutedEvent CloseEvent =
      EventManager.RegisterRoutedEvent(
        "Close",
        RoutingStrategy.Bubble,
        typeof(RoutedEventHandler),
        typeof(BackgroundTaskControl));

    #endregion //Routed events

    #region Constructors

    static BackgroundTaskControl()
    {
      // Makes WPF look up the theme style keyed by this type rather than the base Control style.
      DefaultStyleKeyProperty.OverrideMetadata(
        typeof(BackgroundTaskControl),
        new FrameworkPropertyMetadata(typeof(BackgroundTaskControl)));
    }

    public BackgroundTaskControl()
    {
      m_hideCmd = new DelegateCommand(this.Hide, false);
      this.HideCommand = m_hideCmd;

      // The command can execute only while CanCancel holds, which depends on the current
      // Operation.
      m_cancelCmd = new DelegateCommand(this.Cancel, () => CanCancel, false);
      this.CancelCommand = m_cancelCmd;
      this.ErrBoxCaption = "Error";
      this.DisplaySuccessBox = false;
      this.SuccessBoxCaption = "Success";
    }

    #endregion //Constructors

    #region Properties

    public IOperation Operation
    {
      get { return (IOperation)GetValue(OperationProperty); }
      set { SetValue(OperationProperty, value); }
    }

    /// <summary>
    /// Before an overlay is attached (m_open is false) the new value is only stored, and the
    /// Overlay setter subscribes to it later. While open, the handlers are moved from the old
    /// operation to the new one.
    /// </summary>
    private static void OnOperationChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
    {
      BackgroundTaskControl me = depObj as BackgroundTaskControl;
      if (me.m_open)
      {
        if (e.OldValue != null)
        {
          me.Clear(e.OldValue as IOperation);
        }
        if (e.NewValue != null)
        {
          me.Set(e.NewValue as IOperation);
        }
      }
    }

    private void Clear(IOperation operation)
    {
      operation.Cancelled -= OnOperationAborted;
      operation.Faulted -= OnOperationAborted;
      operation.Finished -= OnOperationEnded;
    }

    private void Set(IOperation operation)
    {
      operation.Finished += OnOperationEnded;
      operation.Cancelled += OnOperationAborted;
      operation.Faulted += OnOperationAborted;
    }    

    /// <summary>
    /// Cancellation and fault can be raised off the UI thread, so the overlay work is marshalled
    /// with Execute.OnUIThread. m_open is cleared at once so that OnOperationChanged stops
    /// resubscribing. No message box is shown on this path.
    /// </summary>
    private void OnOperationAborted(object sender, EventArgs args)
    {
      m_open = false;
      Execute.OnUIThread(() =>
        {
          if (Overlay != null)
          {
            Overlay.Close(false);
          }
          Clear(Operation);
        });
    }

    /// <summary>
    /// A message is shown only if the overlay was not closed first and the operation asks for an
    /// end message. On success a box appears only when DisplaySuccessBox is true, which is false by
    /// default. On failure it appears only when the Error flag is set. A result that is neither
    /// Successful nor Error closes the overlay silently.
    /// </summary>
    private void OnOperationEnded(object sender, EventArgs<StatusResult> args)
    {
      m_open = false;
      Execute.OnUIThread(() =>
        {
          if (!m_hidden && Operation.DisplayEndMessage)
          {
            if (args.Value.Successful)
            {
              if (this.DisplaySuccessBox)
              {
                ServicesContainer.MessageBox.Show(args.Value.Detail, this.SuccessBoxCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
              }
            }
            else if (args.Value.Error)
            {
              ServicesContainer.MessageBox.Show(args.Value.Detail, this.ErrBoxCaption, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            }
          }
          if (Overlay != null)
          {
            Overlay.Close(false);
          }

          Clear(Operation);
        });
    }

    /// <summary>
    /// Operation is set in the initializer, before Open assigns Overlay, which satisfies the
    /// Overlay setter's need for a non-null Operation.
    /// </summary>
    public static IOverlay Open(IOperation operation, IModalOverlayManager manager)
    {
      BackgroundTaskControl control = new BackgroundTaskControl { Operation = operation };
      return control.Open(manager);
    }    

    /// <summary>
    /// The overlay is created first and assigned to Overlay. If the operation had already stopped
    /// running, the setter closed it and m_open is false, so it is returned without being
    /// displayed.
    /// </summary>
    public IOverlay Open(IModalOverlayManager manager)
    {
      OverlayDetails details = new OverlayDetails(this);

      IOverlay overlay = manager.Create(details);
      overlay.AllowResize = false;
      Overlay = overlay;
      if (m_open)
      {
        manager.DisplayNonModal(overlay);
      }
      return overlay;
    }

    public static void Open(IOperation operation, IOverlayManager manager)
    {
      BackgroundTaskControl control = new BackgroundTaskControl { Operation = operation };
      control.Open(manager);
    }    

    /// <summary>
    /// manager.Open displays the overlay at once, and the Overlay assignment then closes it
    /// immediately if the operation is no longer running.
    /// </summary>
    public void Open(IOverlayManager manager)
    {
      OverlayDetails details = new OverlayDetails(this);

      IOverlay overlay = manager.Open(details);
      overlay.AllowResize = false;
      Overlay = overlay;
    }

    private IOverlay m_overlay;
    /// <summary>
    /// Assigning a new non-null overlay resets m_hidden, hooks its Closed event and subscribes to
    /// Operation, which must be non-null here. If the operation is not running, it unsubscribes
    /// again and closes the overlay right away. Assigning null only unhooks the previous overlay.
    /// </summary>
    public IOverlay Overlay
    {
      get
      {
        return m_overlay;
      }
      set
      {
        if (m_overlay != value)
        {
          if (m_overlay != null)
          {
            m_overlay.Closed -= OnOverlayClosed;
          }
          if (value != null)
          {
            m_hidden = false;
            value.Closed += OnOverlayClosed;
            Set(Operation);
            if (!Operation.IsRunning)
            {
              Clear(Operation);
              value.Close(false);
              m_open = false;
            }
            else
            {
              m_open = true;
            }
          }
          m_overlay = value;
        }
      }
    }

    /// <summary>
    /// False whenever no operation is set, so the Cancel command is disabled.
    /// </summary>
    public bool CanCancel
    {
      get
      {
        if (Operation == null)
        {
          return false;
        }

        return Operation.AllowCancellation;
      }
    }

    public ICommand HideCommand
    {
      get { return (ICommand)GetValue(HideCommandProperty); }
      private set { SetValue(HideCommandPropertyKey, value); }
    }

    public ICommand CancelCommand
    {
      get { return (ICommand)GetValue(CancelCommandProperty); }
      private set { SetValue(CancelCommandPropertyKey, value); }
    }

    public event RoutedEventHandler Close
    {
      add { AddHandler(BackgroundTaskControl.CloseEvent, value); }
      remove { RemoveHandler(BackgroundTaskControl.CloseEvent, value); }
    }

    public void Hide()
    {
      if (Overlay != null)
      {
        Overlay.Close(false);
      }

      this.RaiseEvent(new RoutedEventArgs(CloseEvent));
    }

    /// <summary>
    /// The operation is cancelled before the overlay is hidden. Hide then raises Close even when no
    /// overlay is attached.
    /// </summary>
    public void Cancel()
    {
      if (Operation != null)
      {
        Operation.Cancel();
      }

      this.Hide();
    }

    #endregion //Properties

    #region OverlayProperties

    public string ErrBoxCaption
    {
      get;
      set;
    }

    public bool DisplaySuccessBox
    {
      get;
      set;
    }

    public string SuccessBoxCaption
    {
      get;
      set;
    }

    /// <summary>
    /// Runs however the overlay closes, whether by the user, Hide or the end handlers. It
    /// unsubscribes from the operation and sets m_hidden, which stops a still-pending
    /// OnOperationEnded callback from showing a message.
    /// </summary>
    private void OnOverlayClosed(object sender, EventArgs args)
    {
      IOverlay overlay = sender as IOverlay;

      Clear(Operation);
      m_open = false;

      overlay.Closed -= OnOverlayClosed;
      m_hidden = true;
    }

    #endregion //OverlayProperties

    #region Fields

    private DelegateCommand m_hideCmd;
    private DelegateCommand m_cancelCmd;
    /// <summary>
    /// True from the moment a running operation gets an overlay until it ends or the overlay
    /// closes.
    /// </summary>
    private bool m_open;
    private bool m_hidden;

    #endregion //Fields
  }
}
