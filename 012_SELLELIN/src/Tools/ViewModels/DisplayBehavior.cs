/*
 * Lets a view model show other view models through an assigned IDisplayContentService, which
 * returns a container object for each item shown. Display only forwards the request. DisplayChild
 * also records the container in a lazily created list, raises ChildCount and wraps the closed
 * callback so that the container is removed and the count lowered before the caller's callback
 * runs. ChildCount drives HasDisplayedChildren, which raises HasDisplayedChildrenChanged only when
 * it flips between no children and some children. DisplayService must be set before any display
 * call.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using SELLELIN.Tools.Services;

namespace SELLELIN.Tools.ViewModels
{
    public interface IDisplayBehavior : IViewModelBehavior
    {
        event EventHandler HasDisplayedChildrenChanged;

        int ChildCount { get; }

        bool HasDisplayedChildren { get; }

        IDisplayContentService DisplayService { get; set; }

        object Display( ViewModelBase content );

        object Display( ViewModelBase content, DisplayArgs args );

        object Display( ViewModelBase content, Action<ViewModelBase, object> closedCallback );

        object Display( ViewModelBase content, Action<ViewModelBase, object> closedCallback, DisplayArgs args );

        object DisplayChild( ViewModelBase content );

        object DisplayChild( ViewModelBase content, DisplayArgs args );

        object DisplayChild( ViewModelBase content, Action<ViewModelBase, object> closedCallback );

        object DisplayChild( ViewModelBase content, Action<ViewModelBase, object> closedCallback, DisplayArgs args );

        object GetChild( int index );
    }

    /// <summary>
    ///   Behavior that allows an object to display another object.
    /// </summary>
    public class DisplayBehavior : IDisplayBehavior
    {
        public DisplayBehavior( ViewModelBase parent )
        {
            this.Parent = parent;
        }

        public event EventHandler HasDisplayedChildrenChanged;

        public ViewModelBase Parent { get; protected set; }

        public IDisplayContentService DisplayService { get; set; }

        private int m_childCount;
        /// <summary>
        /// Every write recomputes HasDisplayedChildren; going from 1 to 0 turns it false and raises
        /// the change event, while going from 1 to 2 raises nothing.
        /// </summary>
        public int ChildCount
        {
            get
            {
                return m_childCount;
            }
            private set
            {
                m_childCount = value;
                HasDisplayedChildren = m_childCount > 0;
            }
        }

        private List<object> _privateList;
        /// <summary>
        /// The list is created on first use, so a view model that never shows children never
        /// allocates it.
        /// </summary>
        private List<object> Children
        {
            get
            {
                if ( _privateList == null )
                {
                    _privateList = new List<object>( );
                }

                return _privateList;
            }
        }

        public object GetChild( int index )
        {
            // The index is checked against ChildCount; with two open children, indices 0 and 1 are
            // valid and 2 throws IndexOutOfRangeException.
            if ( index >= 0 && index < ChildCount )
            {
                return Children[index];
            }

            throw new IndexOutOfRangeException( "No such child exists." );
        }

        private bool m_hasChildren;

        public bool HasDisplayedChildren
        {
            get
            {
                return m_hasChildren;
            }
            set
            {
                // Only a real change raises the event, so repeated writes of the same value stay
                // silent.
                if ( m_hasChildren != value )
                {
                    m_hasChildren = value;
                    if ( HasDisplayedChildrenChanged != null )
                    {
                        HasDisplayedChildrenChanged( this, EventArgs.Empty );
                    }
                }
            }
        }

        /// <summary>
        /// Displays the given content.
        /// </summary>
        /// <param name="content">The content to display.</param>
        /// <returns>The displayed container.</returns>
        public object Display( ViewModelBase content )
        {
            // These overloads fill the missing callback and args with null and end in the
            // three-parameter form.
            return Display( content, null, (DisplayArgs) null );
        }

        /// <summary>
        /// Displays the given content.
        /// </summary>
        /// <param name="content">The content to display.</param>
        /// <param name="args">Display options.</param>
        /// <returns>The displayed container.</returns>
        public object Display( ViewModelBase content, DisplayArgs args )
        {
            return Display( content, null, args );
        }

        /// <summary>
        /// Displays the given content.
        /// </summary>
        /// <param name="content">The content to display.</param>
        /// <param name="closedCallback">Callback for when the content is closed.</param>
        /// <returns>The displayed container.</returns>
        public object Display( ViewModelBase content, Action<ViewModelBase, object> closedCallback )
        {
            return Display( content, closedCallback, null );
        }

        /// <summary>
        /// Displays the given content.
        /// </summary>
        /// <param name="content">The content to display.</param>
        /// <param name="closedCallback">Callback for when the content is closed.</param>
        /// <param name="args">Display options.</param>
        /// <returns>The displayed container.</returns>
        public object Display( ViewModelBase content, Action<ViewModelBase, object> closedCallback, DisplayArgs args )
        {
            // Throws instead of doing nothing when no service is set.
            if ( DisplayService == null )
                throw new InvalidOperationException( "Can't display content when no display service is assigned." );

            // The closed callback and args go to the service unchanged, and this path does not
            // touch Children or ChildCount.
            object container = DisplayService.DisplayContent( content, closedCallback, args );

            return container;
        }

        public object DisplayChild( ViewModelBase content )
        {
            return DisplayChild( content, null, (DisplayArgs) null );
        }

        public object DisplayChild( ViewModelBase content, DisplayArgs args )
        {
            return DisplayChild( content, null, args );
        }

        public object DisplayChild( ViewModelBase content, Action<ViewModelBase, object> closedCallback )
        {
            return DisplayChild( content, closedCallback, null );
        }

        public object DisplayChild( ViewModelBase content, Action<ViewModelBase, object> closedCallback, DisplayArgs args )
        {
            if ( DisplayService == null )
                throw new InvalidOperationException( "Can't display child when no display service is assigned." );

            // The wrapper runs when the service reports the content closed. It removes the
            // container from Children, lowers ChildCount and then calls the caller's callback, if
            // any, with the same view model and container.
            object container = DisplayService.DisplayContent( content, ( obj, objCont ) =>
            {
                Children.Remove( objCont );
                ChildCount--;

                if ( closedCallback != null )
                {
                    closedCallback( obj, objCont );
                }
            }, args );

            // The container is recorded only after DisplayContent returns, and each call adds one,
            // so three DisplayChild calls leave ChildCount at 3 until their contents close.
            Children.Add( container );
            ChildCount++;
            return container;
        }

        private void OnContentClosed( ViewModelBase obj, object container )
        {
            Children.Remove( container );
            ChildCount--;
        }
    }
}
