using System.Collections.Generic;
using System.Linq;

namespace SELLELIN.valreNo.ConfigTool.Mapper.Services
{
    /// <summary>
    /// This is used to reuse ViewIDs for map items being created.  Calling ReturnID is necessary
    /// to save the object generating the ID work.
    /// </summary>
    public class IDManager
    {
        /// <summary>
        /// IDs start at 0 and grow by one only when the stack of returned IDs is empty.
        /// </summary>
        private int m_lastID = 0;
        private Stack<ViewID> m_ids = new Stack<ViewID>();

        public ViewID GetID()
        {
            if (m_ids.Any())
            {
                // Returned IDs are reused last in, first out; an ID returned twice will be given
                // out twice.
                return m_ids.Pop();
            }
            return GenerateID();
        }

        public void ReturnID(ViewID id)
        {
            m_ids.Push(id);
        }

        private ViewID GenerateID()
        {
            ViewID result = new ViewID(m_lastID);
            m_lastID++;
            return result;
        }
    }
}
