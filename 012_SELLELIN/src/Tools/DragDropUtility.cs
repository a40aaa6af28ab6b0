using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Documents;

using SELLELIN.Controls;


namespace SELLELIN.Tools
{
  /// <summary>
  /// Definition of the drag and drop utility.
  /// 
  /// ### How-to ###
  /// You will have to instantiate this class once and then subscribe and unsubscribe you elements to our from it.
  /// All delegates defined in this class are to be implemented by you in your non-static class and need to have the defined signature.
  /// </summary>
  public class DragDropUtility
  {
    #region Declarations
    //################################################################
    //Local aliases and constants
    public const int INACTIVE_SIZE = 4;
    internal delegate Point GetMousePosition(IInputElement elem);

    public delegate bool CreateData(DragArgs e, out DataObject data, out DragDropEffects effects);
    public delegate DragDropEffects AllowDrop(DropArgs e);
    public delegate void HandleDrop(DropArgs e);
    public delegate void NotifyFinished(DragArgs e, DataObject data, DragDropEffects effects);
    public delegate void MoveData(DragArgs e);
    public delegate DragDropEffects LeaveDrop(DropArgs e);

    //################################################################
    //Members
    private bool                 m_canDrag = false;
    private Point                m_start;
    private DataObject           m_data;
    private DragDropEffects      m_allowedEffects;
    private DragDropEffects      m_curEffects;
    private FrameworkElement     m_object;
    private DragData             m_curDrag;
    private DragArgs             m_curDragArgs;
    private Point                m_adornerStart;
    private DraggedAdorner       m_adorner;

    private Dictionary<UIElement, DragData> m_dragSubscriptions = new Dictionary<UIElement,DragData>();
    private Dictionary<UIElement, DropData> m_dropSubscriptions = new Dictionary<UIElement,DropData>();
    #endregion


    #region Standard Properties and Methods
    //################################################################
    /// <summary>
    /// Constructor.
    /// The main container property will be assigned to null, in this case you won't be able to use dragged adorners.
    /// </summary>
    public DragDropUtility() : this(null)
    {
    }


    //################################################################
    /// <summary>
    /// Constructor.
    /// The uppermost container, which should be used for dragged adorners (Usually this is the root/app window or the uppermost panel).
    /// </summary>
    /// <param name="mainContainer">the uppermost object for dragged adorners. If null you won't be able to use adorners</param>
    public DragDropUtility(UIElement mainContainer)
    {
      MainContainer = mainContainer;
    }

    public UIElement MainContainer { get; set; }
    #endregion



    #region Drag
    //################################################################
    #region Subscribe Overloads
    /// <summary>
    /// Subscribes a specific element of the gui for drag operations.
    /// 
    /// The element can now be used as a source for drag/drop operations.
    /// A gesture visible by default on Windows (left mouse down on label and moving) will now initiate a drag operation.
    /// The delegate passed must return us the data to our drag.
    /// It is also his responsibility to specify the allowed drag effects.
    /// </summary>
    /// <param name="element">The gui element: the source of the drag/drop operation</param>
    /// <param name="getData">The callback for data and effects</param>
    /// <param name="moveData">The callback removing the data from the source</param>
    /// <param name="draggingTemplate">DataTemplate for the drag adorner. Must implement one of the available interfaces for drag/drop adorners in this project (IDragAdornerData)</param>
    /// <param name="notifyFinished">The callback notifying that the drag has ended.</param>
    public void SubscribeDrag(UIElement element, CreateData getData)
    {
      SubscribeDrag(element, getData, null, null, null, null);
    }

    public void SubscribeDrag(UIElement element, CreateData getData, NotifyFinished notifyFinished)
    {
      SubscribeDrag(element, getData, null, null, null, notifyFinished);
    }

    public void SubscribeDrag(UIElement element, CreateData getData, DataTemplate draggingTemplate)
    {
      SubscribeDrag(element, getData, null, draggingTemplate, null, null);
    }

    public void SubscribeDrag(UIElement element, CreateData getData, DataTemplateSelector draggingTemplateSelector)
    {
      SubscribeDrag(element, getData, null, null, draggingTemplateSelector, null);
    }

    public void SubscribeDrag(UIElement element, CreateData getData, MoveData moveData)
    {
      SubscribeDrag(element, getData, moveData, null, null, null);
    }

    public void SubscribeDrag(UIElement element, CreateData getData, MoveData moveData, DataTemplate draggingTemplate)
    {
      SubscribeDrag(element, getData, moveData, draggingTemplate, null, null);
    }

    public void SubscribeDrag(UIElement element, CreateData getData, MoveData moveData, DataTemplateSelector draggingTemplateSelector)
    {
      SubscribeDrag(element, getData, moveData, null, draggingTemplateSelector, null);
    }

    private void SubscribeDrag(UIElement element, CreateData getData, MoveData moveData, DataTemplate draggingTemplate, DataTemplateSelector draggingTemplateSelector, NotifyFinished notifyFinished)
    {
      // Subscribing an element twice is ignored; the first callbacks stay in effect.
      if (!m_dragSubscriptions.ContainsKey(element))
      {
        DragData DD = new DragData();
        DD.dataFunction = getData;
        DD.moveFunction = moveData;
        DD.mouseDown = new MouseButtonEventHandler(OnMouseDown);
        DD.mouseMove = new MouseEventHandler(OnMouseMove);
        DD.mouseUp = new MouseButtonEventHandler(OnMouseUp);
        DD.mouseLeave = new MouseEventHandler(OnMouseLeave);
        DD.notifyFinished = notifyFinished;
        // An adorner needs both a template or selector and a main container to draw into; without
        // a container it is silently turned off.
        DD.useAdorner = (draggingTemplate != null || draggingTemplateSelector != null) && (this.MainContainer != null);
        DD.adornerTemplate = draggingTemplate;
        DD.templateSelector = draggingTemplateSelector;

        // handledEventsToo is true so the helper also sees events that child controls, such as
        // buttons or text boxes, already marked handled.
        element.AddHandler(UIElement.MouseDownEvent, DD.mouseDown, true);
        // The preview (tunnelling) move event is used so the parent sees movement before any child
        // handles it.
        element.AddHandler(UIElement.PreviewMouseMoveEvent, DD.mouseMove, true);

        element.AddHandler(UIElement.MouseUpEvent, DD.mouseUp, true);

        element.AddHandler(UIElement.MouseLeaveEvent, DD.mouseLeave, true);

        m_dragSubscriptions.Add(element, DD);
      }
    }
    #endregion



    #region Unsubscribe
    //################################################################
    /// <summary>
    /// Will tell you if this element is registered for drag purposes.
    /// </summary>
    /// <param name="element">The element in question</param>
    /// <returns></returns>
    public bool IsDragSubscribed(UIElement element)
    {
      return m_dragSubscriptions.ContainsKey(element);
    }


    //################################################################
    /// <summary>
    /// Unsubscribe the given element from drag purposes. It is save to call this even if you cannot be sure, it is still subscribed.
    /// </summary>
    /// <param name="element">The gui element, you no longer want to be a drag source.</param>
    public void UnsubscribeDrag(UIElement element)
    {
      DragData RemovedData;

      if (m_dragSubscriptions.TryGetValue(element, out RemovedData))
      {
        m_dragSubscriptions.Remove(element);
        element.RemoveHandler(UIElement.MouseDownEvent, RemovedData.mouseDown);
        element.RemoveHandler(UIElement.PreviewMouseMoveEvent, RemovedData.mouseMove);
        element.RemoveHandler(UIElement.MouseUpEvent, RemovedData.mouseUp);
        element.RemoveHandler(UIElement.MouseLeaveEvent, RemovedData.mouseLeave);
      }
    }
    #endregion
    #endregion



    #region Drop
    //################################################################
    #region Subscribe Overloads
    /// <summary>
    /// Subscribe to a type of data for a given element.
    /// </summary>
    /// <param name="element">The gui element, you want to be able to drop things on.</param>
    /// <param name="type">The type of data to support: here e.g. DataFormats.Text</param>
    /// <param name="doDrop">The callback will be invoked when something is dropped</param>
    public void SubscribeDrop(UIElement element, string type, HandleDrop doDrop)
    {
      SubscribeDrop(element, new TypeSpecificDropData(doDrop, type));
    }
    public void SubscribeDrop(UIElement element, Type type, HandleDrop doDrop)
    {
      SubscribeDrop(element, new TypeSpecificDropData(doDrop, type));
    }
    public void SubscribeDrop(UIElement element, Type type, HandleDrop doDrop, AllowDrop allowDrop)
    {
      SubscribeDrop(element, new TypeSpecificDropData(doDrop, allowDrop, type));
    }


    //################################################################
    /// <summary>
    /// Subscribe to a type of data for a given element.
    /// </summary>
    /// <param name="element">The gui element, you want to be able to drop things on.</param>
    /// <param name="typeSpecific">The supported data type together with the callbacks for entering, moving over, leaving and dropping.</param>
    public void SubscribeDrop(UIElement element, TypeSpecificDropData typeSpecific)
    {
      DropData DropData;

      // Further subscriptions for an element only add another type entry; the routed handlers are
      // attached once per element.
      if (m_dropSubscriptions.TryGetValue(element, out DropData))
      {
        DropData.typeSpecifiedEntries.Add(typeSpecific);
      }
      else
      {
        DropData = new DropData();
        DropData.dragEnter = new DragEventHandler(OnDragEnter);
        DropData.dragOver = new DragEventHandler(OnDragOver);
        DropData.dragLeave = new DragEventHandler(OnDragLeave);
        DropData.drop = new DragEventHandler(OnDrop);
      
        DropData.typeSpecifiedEntries.Add(typeSpecific);

        // AllowDrop must be true or WPF raises no drag events on the element.
        element.AllowDrop = true;
        element.AddHandler(UIElement.DragEnterEvent, DropData.dragEnter, true);
        element.AddHandler(UIElement.DragOverEvent, DropData.dragOver, true);
        element.AddHandler(UIElement.DragLeaveEvent, DropData.dragLeave, true);
        element.AddHandler(UIElement.DropEvent, DropData.drop, true);
      
        m_dropSubscriptions.Add(element, DropData);
      }
    }
    #endregion


    #region Unsubscribe
    //################################################################
    /// <summary>
    /// Will tell you if this element is registered for drop purposes, no matter if for a specified type or not.
    /// </summary>
    /// <param name="element">The gui element to check if it is subscribed to drop operations</param>
    /// <returns>True or false</returns>
    public bool IsElementDropSubscribed(UIElement element)
    {
      return m_dropSubscriptions.ContainsKey(element);
    }

    /// <summary>
    /// Will tell you if a specific gui element is registered for a drop operation for a given data-type.
    /// </summary>
    /// <param name="element">The gui element for testing if it is drop-subscribed</param>
    /// <param name="type">The datatype in question.</param>
    /// <returns>True or false</returns>
    public bool IsTypeDropSubscribed(UIElement element, Type type)
    {
      DropData DropData;

      return m_dropSubscriptions.TryGetValue(element, out DropData) ? DropData.typeSpecifiedEntries.Any(entry => entry.dType == type) : false;
    }


    //################################################################
    /// <summary>
    /// Unsubscribe the given element for all drop operations. It is save to call this even if you cannot be sure that it is still subscribed.
    /// </summary>
    /// <param name="element">The gui element, you no longer want to be a drop object.</param>
    public void UnsubscribeDrop(UIElement element)
    {
      DropData RemovedData;

      if (m_dropSubscriptions.TryGetValue(element, out RemovedData))
      {
        m_dropSubscriptions.Remove(element);

        // AllowDrop is reset to false even if it was true before subscribing.
        element.AllowDrop = false;
        element.RemoveHandler(UIElement.DragEnterEvent, RemovedData.dragEnter);
        element.RemoveHandler(UIElement.DragOverEvent, RemovedData.dragOver);
        element.RemoveHandler(UIElement.DragLeaveEvent, RemovedData.dragLeave);
        element.RemoveHandler(UIElement.DropEvent, RemovedData.drop);
      }
    }


    //################################################################
    /// <summary>
    /// Unsubscribe the given element, from a drag operation that is using a the things it previously subscribed to (multiple times if necessary)
    /// </summary>
    /// <param name="element">The gui element, you no longer want to be a drop object.</param>
    /// <param name="type">The type to unsubscribe from.</param>
    public void UnsubscribeDropType(UIElement element, string type)
    {
      DropData DropData;

      if (m_dropSubscriptions.TryGetValue(element, out DropData))
      {
        //Find items to remove
        TypeSpecificDropData Remove = null;
        foreach (TypeSpecificDropData entry in DropData.typeSpecifiedEntries)
          if (entry.isStrDType && entry.strDType == type)
          {
            Remove = entry;
            break;
          }


        //Remove the items
        if (Remove != null)
        {
          DropData.typeSpecifiedEntries.Remove(Remove);
          //If there no longer are any types specified, so nothing left that could be dropped here
          if (DropData.typeSpecifiedEntries.Count <= 0)
            UnsubscribeDrop(element);
        }
      }
      else
        throw new InvalidOperationException("Attempted to unsubscribe an element that is not subscribed.");
    }


    //################################################################
    /// <summary>
    /// Unsubscribe the given element, from a drag operation that is using a the things it previously subscribed to (multiple times if necessary)
    /// </summary>
    /// <param name="element">The gui element, you no longer want to be a drop object.</param>
    /// <param name="type">The type to unsubscribe from.</param>
    public void UnsubscribeDropType(UIElement element, Type type)
    {
      DropData DropData;

      if (m_dropSubscriptions.TryGetValue(element, out DropData))
      {
        //Find items to remove
        TypeSpecificDropData Remove = null;
        foreach (TypeSpecificDropData entry in DropData.typeSpecifiedEntries)
          if (!entry.isStrDType && entry.dType == type)
          {
            Remove = entry;
            break;
          }

        //Remove the items
        if (Remove != null)
        {
          DropData.typeSpecifiedEntries.Remove(Remove);
          //If there no longer are any types specified, so nothing left that could be dropped here
          if (DropData.typeSpecifiedEntries.Count <= 0)
            UnsubscribeDrop(element);
        }
      }
      else
        throw new InvalidOperationException("Attempted to unsubscribe an element that is not subscribed.");
    }
    #endregion
    #endregion



    #region Drag_Handler
    //################################################################
    /// <summary>
    /// One-time subscription method: will store start position, check if subscribed and retrieve data and effects.
    /// </summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">The Event</param>
    private void OnMouseDown(object sender, MouseButtonEventArgs e) 
    {
      UIElement Container = sender as UIElement;

      m_start = e.GetPosition(Container);

      // Only presses on subscribed elements set up drag state; m_start is still updated for every
      // press.
      if (m_dragSubscriptions.TryGetValue(Container, out m_curDrag))
      {
        m_object = e.OriginalSource as FrameworkElement;

        if (m_object != null)
        {
          m_curDragArgs = new DragArgs(Container, m_object, e.GetPosition);

          // If the callback returns false, nothing is captured and no drag can start until the
          // next press.
          m_canDrag = m_curDrag.dataFunction(m_curDragArgs, out m_data, out m_allowedEffects);
          if (m_canDrag)
          {
            // Capturing the hit element keeps move and up events arriving after the cursor leaves
            // it.
            Mouse.Capture(m_object, CaptureMode.Element);

            if (MainContainer != null)
            {
              m_adornerStart = e.GetPosition(MainContainer);
              // Stores the offset of the clicked element's top-left corner in main container
              // coordinates, so the adorner keeps the same grab point under the cursor. Example:
              // cursor at (100,50) in the container and (10,5) in the element gives an offset of
              // (90,45).
              Vector Diff = Point.Subtract(m_adornerStart, e.GetPosition(m_object));
              m_adornerStart.X = Diff.X;
              m_adornerStart.Y = Diff.Y;
            }
          }
        }
      }
    }


    //################################################################
    /// <summary>
    /// Will initiate the drag operation if the position has been changed enough.
    /// This event is called often and without big changes in position.
    /// </summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">The event</param>
    private void OnMouseMove(object sender, MouseEventArgs e) 
    {
      if (!m_canDrag)
        return;

      Vector MoveDelta = Point.Subtract(e.GetPosition(m_curDragArgs.SubscribedElement), m_start);
      // Movement is measured against the subscribed element, the same reference m_start was taken
      // in, so a drag starts only after the pointer moves more than INACTIVE_SIZE units from the
      // press point. Example: a move of (3,3) has length about 4.24 and starts a drag, while (2,3)
      // at about 3.6 does not.
      if (Math.Abs(MoveDelta.Length) > INACTIVE_SIZE) 
      {
        // Cleared before DoDragDrop, which blocks until the drop ends, so mouse moves arriving
        // during or after the operation cannot start a second drag from the same press.
        m_canDrag = false;

        DragDropEffects DragEffects;


        if (m_curDrag.useAdorner)
        {
          // The main container is made a drop target only for the length of the drag, so its
          // DragEnter and DragOver can move the adorner; its previous AllowDrop value is restored
          // once DoDragDrop returns.
          bool OldAllow = MainContainer.AllowDrop;
          MainContainer.AllowDrop = true;

          MainContainer.DragEnter += new DragEventHandler(MainContainer_DragEnter);
          MainContainer.DragOver += new DragEventHandler(MainContainer_DragOver);
          MainContainer.DragLeave += new DragEventHandler(MainContainer_DragLeave);

          // DoDragDrop runs a nested message loop and returns only when the drag has finished, so
          // everything below it runs after the drop.
          DragEffects = DragDrop.DoDragDrop(m_curDragArgs.SubscribedElement, m_data, m_allowedEffects);

          MainContainer.AllowDrop = OldAllow;

          // Removing a newly created delegate works because delegates bound to the same instance
          // method on the same target compare equal.
          MainContainer.DragEnter -= new DragEventHandler(MainContainer_DragEnter);
          MainContainer.DragOver -= new DragEventHandler(MainContainer_DragOver);
          MainContainer.DragLeave -= new DragEventHandler(MainContainer_DragLeave);

          // The adorner may still be attached if the drag ended without a DragLeave or Drop on a
          // subscribed element, for example when it was cancelled.
          if (m_adorner != null)
          {
            m_adorner.Detach();
            m_adorner = null;
          }
        }
        else
        {
          try
          {
            DragEffects = DragDrop.DoDragDrop(m_curDragArgs.SubscribedElement, m_data, m_allowedEffects);
          }
          catch (Exception)
          {
            e.Handled = false;
            return;
          }
        }

        // The finished callback is skipped when the target refused or the drag was cancelled,
        // which both show up as None.
        if (m_curDrag.notifyFinished != null && DragEffects != DragDropEffects.None)
          m_curDrag.notifyFinished(m_curDragArgs, m_data, DragEffects);
        
        e.Handled = true;
      }
    }


    //################################################################
    private void ShowDraggedAdorner(Point cur)
    {
      if (m_adorner == null)
      {
        AdornerLayer Layer = AdornerLayer.GetAdornerLayer(MainContainer);
        if (Layer != null)
          m_adorner = new DraggedAdorner(m_data, m_curDrag.adornerTemplate, m_curDrag.templateSelector, m_object, Layer);
      }

      if (m_adorner != null)
        m_adorner.SetPosition(cur.X - m_adornerStart.X, cur.Y - m_adornerStart.Y);
    }


    //################################################################
    private void RemoveDraggedAdorner()
    {
      if (m_adorner != null)
      {
        m_adorner.Detach();
        m_adorner = null;
      }
    }


    //################################################################
    void MainContainer_DragEnter(object sender, DragEventArgs e)
    {
      ShowDraggedAdorner(e.GetPosition(MainContainer));
      e.Effects = DragDropEffects.None;
    }


    //################################################################
    void MainContainer_DragOver(object sender, DragEventArgs e)
    {
      ShowDraggedAdorner(e.GetPosition(MainContainer));
      e.Effects = DragDropEffects.None;
    }

    
    //################################################################
    void MainContainer_DragLeave(object sender, DragEventArgs e)
    {
      RemoveDraggedAdorner();
    }


    //################################################################
    /// <summary>
    /// Will reset the currently active drag.
    /// </summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">The event</param>
    private void OnMouseUp(object sender, MouseButtonEventArgs e) 
    {
      if (m_object != null)
      {
        // Releases the capture taken on mouse down and clears the state of the drag that just
        // ended.
        Mouse.Capture(m_object, CaptureMode.None);
        m_object = null;
        m_data = null;
        m_curDrag = null;
        m_curDragArgs = null;
      }

      m_canDrag = false;
    }


    //################################################################
    private void OnMouseLeave(object sender, MouseEventArgs e) 
    {
      // Leaving the element before the threshold is reached cancels the pending drag, but the
      // capture and drag state stay until mouse up.
      m_canDrag = false;
    }
    #endregion



    #region Drop_Handler
    //################################################################
    /// <summary>
    /// Will be invoked when a drag operation enters a gui element subscribed for drop functionality for the used datatype.
    /// Calls the enter-delegate and sets effects appropriately.
    /// </summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">The event</param>
    private void OnDragEnter(object sender, DragEventArgs e) 
    {
      UIElement Container = sender as UIElement;
      
      // The effects are reset on each enter; the first entry whose type is present and whose enter
      // callback accepts, or that has no enter callback, decides them.
      m_curEffects = DragDropEffects.None;
      e.Handled = true;

      if (m_curDrag != null && m_curDrag.useAdorner)
        ShowDraggedAdorner(e.GetPosition(MainContainer));

      DropData DropData;
      if (m_dropSubscriptions != null && m_dropSubscriptions.TryGetValue(Container, out DropData))
      {
        foreach (TypeSpecificDropData entry in DropData.typeSpecifiedEntries)
          if (entry.GetDataPresent(e.Data))
          {
            if (entry.enter != null)
            {
              // A None result lets a later entry for a different type try to accept the drop.
              m_curEffects = entry.enter(new DropArgs(Container, e.OriginalSource as Visual, e.GetPosition, entry.GetData(e.Data), e.AllowedEffects, e.KeyStates, e.Source as UIElement));
              if (m_curEffects == DragDropEffects.None)
                continue;
              else
                break;
            }
            else
            {
              // With no enter callback, every effect the source allows is accepted.
              m_curEffects = e.AllowedEffects;
              break;
            }
          }
      }

      e.Effects = m_curEffects;
    }


    //################################################################
    /// <summary>
    /// Will be invoked when a drag operation is over an gui element that is subscribed for dropping for the active datatype.
    /// Calls the over-delegate and sets effects appropriately.
    /// </summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">The event</param>
    private void OnDragOver(object sender, DragEventArgs e) 
    {
      UIElement Container = sender as UIElement;
      
      e.Handled = true;

      if (m_curDrag != null && m_curDrag.useAdorner)
        ShowDraggedAdorner(e.GetPosition(MainContainer));

      DropData DropData;
      if (m_dropSubscriptions.TryGetValue(Container, out DropData))
        foreach (TypeSpecificDropData entry in DropData.typeSpecifiedEntries)
          if (entry.GetDataPresent(e.Data))
          {
            if (entry.over != null)
            {
              m_curEffects = entry.over(new DropArgs(Container, e.OriginalSource as Visual, e.GetPosition, entry.GetData(e.Data), e.AllowedEffects, e.KeyStates, e.Source as UIElement));
              if (m_curEffects == DragDropEffects.None)
                continue;
              else
              {
                e.Effects = m_curEffects; 
                return;
              }
            }
            else
            {
             // An entry with no over callback keeps the effects chosen on enter.
             e.Effects = m_curEffects;
             return;
            }
          }
      
      // Reached when no entry matched or every callback answered None, so the drop is refused.
      m_curEffects = DragDropEffects.None;
      e.Effects = m_curEffects;
    }


    //################################################################
    /// <summary>
    /// Will be invoked when a drag operation leaves a gui element that is subscribed for dropping the active datatype.
    /// Calls the leave-delegate and sets effects appropriately.
    /// </summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">The event</param>
    private void OnDragLeave(object sender, DragEventArgs e) 
    {
      UIElement Container = sender as UIElement;
      
      e.Handled = true;

      // The adorner is removed on leave; the next DragEnter or DragOver draws it again at the new
      // position.
      RemoveDraggedAdorner();
      
      DropData DropData;
      if (m_dropSubscriptions.TryGetValue(Container, out DropData))
        foreach (TypeSpecificDropData entry in DropData.typeSpecifiedEntries)
          if (entry.GetDataPresent(e.Data))
          {
            if (entry.leave != null)
            {
              m_curEffects = entry.leave(new DropArgs(Container, e.OriginalSource as Visual, e.GetPosition, entry.GetData(e.Data), e.AllowedEffects, e.KeyStates, e.Source as UIElement));
              if(m_curEffects == DragDropEffects.None)
                continue;
              else
              {
                e.Effects = m_curEffects; 
                return;
              }
            }
            else
            {
             e.Effects = m_curEffects;
             return;
            }
          }
      
      m_curEffects = DragDropEffects.None;
      e.Effects = m_curEffects;
    }


    //################################################################
    /// <summary>
    /// Will call the handle drop delegate.
    /// </summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">The event</param>
    private void OnDrop(object sender, DragEventArgs e) 
    {
      UIElement Container = sender as UIElement;
      
      e.Handled = true;

      RemoveDraggedAdorner();

      DropData DropData;
      if (m_dropSubscriptions.TryGetValue(Container, out DropData))
        foreach (TypeSpecificDropData entry in DropData.typeSpecifiedEntries)
          if (entry.GetDataPresent(e.Data))
          {
            // The move callback runs before the drop callback, and only when the drop's effects
            // include Move.
            if ((e.Effects & DragDropEffects.Move) != 0 && m_curDrag != null && m_curDrag.moveFunction != null)
              m_curDrag.moveFunction(m_curDragArgs);

            // Every entry whose type is present gets the drop, so an element subscribed to several
            // matching types handles it once per type.
            entry.dropFunction(new DropArgs(Container, e.OriginalSource as Visual, e.GetPosition, entry.GetData(e.Data), e.AllowedEffects, e.KeyStates, e.Source as UIElement));
          }
    }
    #endregion



    #region Subscription_Data
    //################################################################
    public class DragArgs
    {
      private UIElement subscribedElement; public UIElement SubscribedElement { get { return subscribedElement; } }
      private Visual hitItem;              public Visual  HitItem { get { return hitItem; } }
      private GetMousePosition getPos;

      internal DragArgs(UIElement subscribed, Visual hit, GetMousePosition posDeleg)
      {
        subscribedElement = subscribed;
        hitItem = hit;
        getPos = posDeleg;
      }

      /// <summary>
      /// Positions are taken from the event that built these arguments, relative to the given
      /// element.
      /// </summary>
      public Point GetMousePosition(IInputElement element)
      {
        return getPos(element);
      }
    }

    //################################################################
    public class DropArgs : DragArgs
    {
      private object data;                      public Object              Data { get { return data; } }
      private DragDropEffects effects;          public DragDropEffects     AllowedEffects { get { return effects; } }
      private DragDropKeyStates keys;           public DragDropKeyStates   KeyStates { get { return keys; } }
      private UIElement dragSource;             public UIElement           DragSource { get { return dragSource; } }


      internal DropArgs(UIElement subscribed, Visual hit, GetMousePosition posDeleg, Object d, DragDropEffects allowed, DragDropKeyStates curKeys, UIElement source) : base(subscribed, hit, posDeleg)
      {
        data = d;
        effects = allowed;
        keys = curKeys;
        dragSource = source;
      }
    }

    //################################################################
    public class DragData
    {
      public CreateData dataFunction;
      public MoveData moveFunction;
      public bool useAdorner;
      public DataTemplate adornerTemplate;
      public DataTemplateSelector templateSelector;

      public MouseButtonEventHandler mouseDown;
      public MouseEventHandler mouseMove;
      public MouseButtonEventHandler mouseUp;
      public MouseEventHandler mouseLeave;

      public NotifyFinished notifyFinished;

      public DragData()
      {
      }


      public DragData(CreateData create, MouseButtonEventHandler down, MouseEventHandler move, MouseButtonEventHandler up, MouseEventHandler leave)
      {
        dataFunction = create;
        mouseDown = down;
        mouseMove = move;
        mouseUp = up;
        mouseLeave = leave;
      }
    }

    //################################################################
    public class TypeSpecificDropData
    {
      public HandleDrop dropFunction;
      public AllowDrop enter;
      public AllowDrop over;
      public LeaveDrop leave;

      /// <summary>
      /// True means the format is a string name, such as DataFormats.Text; false means dType is
      /// used.
      /// </summary>
      public bool isStrDType = true; //string-type or direct?
      public string strDType;
      public Type dType;
      

      public TypeSpecificDropData(HandleDrop function, string type)
      {
        dropFunction = function;
        isStrDType = true;
        strDType = type;
      }

      public TypeSpecificDropData(HandleDrop function, Type type)
      {
        dropFunction = function;
        isStrDType = false;
        dType = type;
      }

      public TypeSpecificDropData(HandleDrop function, AllowDrop allowFunction, Type type)
      {
        dropFunction = function;
        // The callback given here is used for drag-over only; enter and leave stay null.
        over = allowFunction;
        isStrDType = false;
        dType = type;
      }

      public bool GetDataPresent(IDataObject data)
      {
        // Presence alone is not trusted: the data is actually read as well, and a read that throws
        // counts as not present.
        var isPresent = isStrDType ? data.GetDataPresent(strDType) : data.GetDataPresent(dType);
        try
        {
          var dummy = isStrDType ? data.GetData(strDType) : data.GetData(dType);
          return isPresent;
        }
        catch (Exception)
        {
          return false;
        }
      }


      public object GetData(IDataObject data)
      {
        return isStrDType ? data.GetData(strDType) : data.GetData(dType);
      }
    }

    //################################################################
    public class DropData
    {
      public DragEventHandler dragEnter;
      public DragEventHandler dragOver;
      public DragEventHandler dragLeave;
      public DragEventHandler drop;
      
      public List<TypeSpecificDropData> typeSpecifiedEntries = new List<TypeSpecificDropData>();

      public DropData()
      {
      }

      public DropData(DragEventHandler enter, DragEventHandler over, DragEventHandler leave, DragEventHandler d)
      {
        dragEnter = enter;
        dragOver = over;
        dragLeave = leave;
        drop = d;
      }
    }
    #endregion
  }
}
