using SELLELIN.valreNo.ConfigTool.Mapper.View;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using System;

namespace SELLELIN.valreNo.ConfigTool.Mapper.Services
{
    /// <summary>
    /// This MapColumnView contains functoids.  In the view hierarchy, it is laid out
    /// using a VirtualItemList.  
    /// </summary>
    public class FunctoidColumnView : ColumnView<FunctoidView, FunctoidViewModel>
    {
        /// <summary>
        /// Whichever view model is held here is locked to this column; the setter keeps exactly one
        /// lock in place.
        /// </summary>
        private FunctoidViewModel m_widest;

        public override bool CheckColumnConstraints(MapColumn col)
        {
            return col.Type == MapColumn.ColumnType.FUNCTOID;
        }

        /// <summary>
        /// This is the widest functoid in this column
        /// </summary>
        public FunctoidViewModel Widest
        {
            get
            {
                return m_widest;
            }
            set
            {
                // Unlock the old widest before locking the new one, so a view is never left locked
                // by a column that no longer points at it.
                if (m_widest != value)
                {
                    if (m_widest != null)
                    {
                        m_widest.UnlockView(this);
                    }
                    m_widest = value;
                    if (m_widest != null)
                    {
                        m_widest.LockView(this);
                    }
                }
            }
        }
    }
}
