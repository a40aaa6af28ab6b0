/*
 * Serves as the base for items placed on the mapper. It gives each item a selection behavior, a
 * z-order and a column, and lets subclasses define their index span, their connect items and their
 * attach and detach steps. Before/after tests compare the columns of two items, so both need a
 * Column set. View locking keeps a set of owner objects, and the view counts as locked while any
 * owner holds a lock.
 */
using SELLELIN.Tools.ViewModels;
using SELLELIN.valreNo.ConfigTool.Mapper.Services;
using System;
using System.Linq;
using System.Collections.Generic;

namespace SELLELIN.valreNo.ConfigTool.Mapper.ViewModel
{
    public abstract class MapItemViewModel : ViewModelBase
    {
        /// <summary>
        /// Created on the first LockView; null and empty both mean unlocked.
        /// </summary>
        public List<object> m_locks;
        private int m_zorder = 0;

        protected MapColumn m_col = null;

        /// <summary>
        /// Any value other than INPUT maps to INPUT.
        /// </summary>
        public static Facing GetOpposite(Facing direction)
        {
            if (direction == Facing.INPUT)
                return Facing.OUTPUT;
            return Facing.INPUT;
        }

        public MapItemViewModel()
        {
            SelectableBehavior = new SelectableBehavior(this);
        }

        public virtual void Detach()
        {
        }

        public virtual void Attach()
        {
        }

        public bool IsViewLocked
        {
            get
            {
                return m_locks != null && m_locks.Any();
            }
        }

        /// <summary>
        /// Locking twice with the same owner is recorded once, so a single UnlockView from that
        /// owner releases it.
        /// </summary>
        public void LockView(object owner)
        {
            if (m_locks == null)
                m_locks = new List<object>();

            if(!m_locks.Contains(owner))
                m_locks.Add(owner);
        }

        public void UnlockView(object owner)
        {
            if(m_locks != null)
                m_locks.Remove(owner);
        }

        public ViewID View { get; set; }
        public bool Viewing { get { return View != null; } }

        public int ZOrder
        {
            get
            {
                return m_zorder;
            }
            set
            {
                if(m_zorder != value)
                {
                    m_zorder = value;

                    OnPropertyChanged("ZOrder");
                }
            }
        }

        public abstract int FirstIndex
        {
            get;
        }
        public abstract int LastIndex
        {
            get;
        }

        public virtual MapColumn Column
        {
            get
            {
                return m_col;
            }
            set
            {
                if(m_col != value)
                {
                    m_col = value;

                    OnPropertyChanged("Column");
                }
            }
        }

        /// <summary>
        /// For INPUT, asks whether this item's column comes before the other's; for any other
        /// direction, whether it comes after.
        /// </summary>
        public bool ThisIsDirection(MapItemViewModel other, Facing direction)
        {
            if (direction == Facing.INPUT)
                return ThisIsBefore(other);
            return ThisIsAfter(other);
        }

        public virtual bool ThisIsBefore(MapItemViewModel other)
        {
            return Column.ThisIsBefore(other.Column);
        }

        public virtual bool ThisIsAfter(MapItemViewModel other)
        {
            return Column.ThisIsAfter(other.Column);
        }

        /// <summary>
        /// By default an item exposes no connect items and no dependent items; subclasses override
        /// these.
        /// </summary>
        public virtual IEnumerable<IConnectItem> GetConnectItems(Facing face)
        {
            return Enumerable.Empty<IConnectItem>();
        }

        public virtual IEnumerable<MapItemViewModel> DependentItems
        {
            get
            {
                return Enumerable.Empty<MapItemViewModel>();
            }
        }
    }
}
