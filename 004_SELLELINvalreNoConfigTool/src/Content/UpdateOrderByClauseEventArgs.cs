/*
 * Carries the ORDER BY entries that OrderByClauseContent collects on OK, exposing the list it was
 * given through a get-only property.
 */
using System;
using System.Collections.Generic;
using SELLELIN.valreNo.EditModel;

namespace SELLELIN.valreNo.ConfigTool.Content
{
    public class UpdateOrderByClauseEventArgs : EventArgs
    {
        private IList<OrderByClauseEntry> m_orderByEntries;

        public IList<OrderByClauseEntry> OrderByEntries { get { return m_orderByEntries; } }

        public UpdateOrderByClauseEventArgs(IList<OrderByClauseEntry> orderByEntries)
        {
            m_orderByEntries = orderByEntries;
        }
    }
}
