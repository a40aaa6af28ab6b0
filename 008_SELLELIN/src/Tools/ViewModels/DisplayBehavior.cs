/*
 * Forwards view-model content to an assigned IDisplayContentService, either as independent content
 * or as a tracked child. Child containers returned by the service are kept in a list and counted,
 * and the service's close callback removes them again. The count drives HasDisplayedChildren,
 * whose changes raise HasDisplayedChildrenChanged. DisplayService must be set before any Display
 * or DisplayChild call, or they throw InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using SELLELIN.Tools.Services;

namespace SELLELIN.Tools.ViewModels
{
    /// <summary>
    /// This class handles displaying and managing child content of a ViewModel
    /// </summary>
    public class DisplayBehavior : IDisplayBehavior
    {
        #region IDisplayBehavior Members

        public event EventHandler HasDisplayedChildrenChanged;

        public ViewModelBase Parent { get; protected set; }

        public IDisplayContentService DisplayService { get; set; }

        public DisplayBehavior(ViewModelBase parent)
        {
            Parent = parent;
        }

        public int ChildCount
        {
            get
            {
                return m_childCount;
            }
            private set
            {
                m_childCount = value;
                // The flag is recomputed on every count change, but the event fires only when the
                // count crosses between zero and nonzero. For example, going from 1 to 2 raises
                // nothing, while going from 1 to 0 raises it.
                HasDisplayedChildren = (m_childCount > 0);
            }
        }

        List<object> Children
        {
            get
            {
                // The list is created lazily on first use.
                if (m_list == null)
                {
                    m_list = new List<object>();
                }
                return m_list;
            }
        }

        public object GetChild(int index)
        {
            // The bounds check uses ChildCount rather than the list size. Both change together
            // wherever children are added or removed.
            if ((index >= 0) && (index < ChildCount))
            {
                return Children[index];
            }

            throw new IndexOutOfRangeException("No such child exists.");
        }

        public bool HasDisplayedChildren
        {
            get
            {
                return m_hasChildren;
            }
            set
            {
                // Assigning the current value again is ignored, so listeners only hear real
                // changes.
                if (m_hasChildren != value)
                {
                    m_hasChildren = value;
                    if (HasDisplayedChildrenChanged != null)
                    {
                        HasDisplayedChildrenChanged.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }

        public object Display(ViewModelBase content)
        {
            return Display(content, null, null);
        }

        public object Display(ViewModelBase content, DisplayArgs args)
        {
            return Display(content, null, args);
        }

        public object Display(ViewModelBase content, Action<ViewModelBase, object> closedCallback)
        {
            return Display(content, closedCallback, null);
        }

        /// <summary>
        /// Plain Display does not track the content. The caller's callback goes straight to the
        /// service.
        /// </summary>
        public object Display(ViewModelBase content, Action<ViewModelBase, object> closedCallback, DisplayArgs args)
        {
            if (DisplayService == null)
            {
                throw new InvalidOperationException("Can't display content when no display service is assigned.");
            }

            return DisplayService.DisplayContent(content, closedCallback, args);
        }

        public object DisplayChild(ViewModelBase content)
        {
            return DisplayChild(content, null, null);
        }

        public object DisplayChild(ViewModelBase content, DisplayArgs args)
        {
            return DisplayChild(content, null, args);
        }

        public object DisplayChild(ViewModelBase content, Action<ViewModelBase, object> closedCallback)
        {
            return DisplayChild(content, closedCallback, null);
        }
        
        public object DisplayChild(ViewModelBase content, Action<ViewModelBase, object> closedCallback, DisplayArgs args)
        {
            if (DisplayService == null)
            {
                throw new InvalidOperationException("Can't display child when no display service is assigned.");
            }

            // The local CloserCallback is handed to the service instead of the caller's callback.
            // When the service reports a close, the container is untracked before the caller's
            // callback runs.
            object container = DisplayService.DisplayContent(content, CloserCallback, args);

            Children.Add(container);
            ChildCount++;

            return container;

            void CloserCallback(ViewModelBase vm, object obj)
            {
                // This only removes an entry if the service passes back the same container object
                // that DisplayContent returned.
                Children.Remove(obj);
                ChildCount--;
                // The caller's callback is optional and skipped when null.
                closedCallback?.Invoke(vm, obj);
            }
        }

        #endregion

        /// <summary>
        /// Untracks a container the same way CloserCallback does, but without notifying any caller.
        /// </summary>
        void OnContentClosed(ViewModelBase obj, object container)
        {
            Children.Remove(container);
            ChildCount--;
        }

        #region Private Data

        /// <summary>
        /// m_childCount is written only through ChildCount's setter, which keeps
        /// HasDisplayedChildren derived from it.
        /// </summary>
        int m_childCount;
        List<object> m_list;
        bool m_hasChildren;

        #endregion
    }
}
