/*
 * Carries where-clause entries to event handlers. The list is stored as given and not copied, so
 * handlers get the caller's own list, which may be null.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using SELLELIN.valreNo.EditModel;

namespace SELLELIN.valreNo.ConfigTool.Content
{
    public class UpdateWhereClauseEventArgs : EventArgs
    {
        private IList<WhereClauseEntry> m_whereEntries;
        public IList<WhereClauseEntry> WhereEntries
        {
            get { return m_whereEntries; }
        }

        public UpdateWhereClauseEventArgs(IList<WhereClauseEntry> whereEntries) : base()
        {
            m_whereEntries = whereEntries;
        }
    }
}
