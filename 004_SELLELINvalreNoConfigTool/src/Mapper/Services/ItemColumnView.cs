using SELLELIN.valreNo.ConfigTool.Mapper.View;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using System;

namespace SELLELIN.valreNo.ConfigTool.Mapper.Services
{
    /// <summary>
    /// This MapColumnView contains MapElementViews.  In the view hierarchy, it is laid out
    /// using a VirtualItemList. 
    /// </summary>
    public class ItemColumnView : ColumnView<MapElementView, MapElementViewModel>
    {
        private MapElementViewModel m_widest;

        public override bool CheckColumnConstraints(MapColumn col)
        {
            return col.Type == MapColumn.ColumnType.ITEM;
        }

        /// <summary>
        /// This keeps track of the widest view currently in the column
        /// </summary>
        public MapElementViewModel Widest
        {
            get
            {
                return m_widest;
            }
            set
            {
                // Unlock the old widest before locking the new one, so only the current widest
                // stays locked to this column.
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
