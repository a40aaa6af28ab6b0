/*
 * Walks the connection graph of IConnectItem. Predecessors are the current item's InputItems and
 * successors its OutputItems, addressed by index in their enumeration order. MoveForward and
 * MoveBackward replace this navigator's cursor. GetPredecessor, GetSuccessor, Predecessors and
 * Successors return new navigators and leave this one where it is.
 */
using SELLELIN.Tools;
using System.Collections.Generic;
using System.Linq;

namespace SELLELIN.valreNo.ConfigTool.Mapper.Services
{
    /// <summary>
    /// convenience class to help iterate through the map structure
    /// </summary>
    public class MapNavigator : INavigator<IConnectItem>
    {
        /// <summary>
        /// CTOR
        /// </summary>
        /// <param name="start"></param>
        public MapNavigator(IConnectItem start)
        {
            m_cur = start;
        }

        #region INavigator

        /// <summary>
        /// This is only stored here; marking nodes visited is up to the traversal code.
        /// </summary>
        public bool IsVisited { get; set; }

        private IConnectItem m_cur;
        public IConnectItem Current { get { return m_cur; } }

        public TraversalDirection SupportedTraversalDirection { get { return TraversalDirection.INBOUND_AND_OUTBOUND; } }

        public int PredecessorCount
        {
            get
            {
                return m_cur.InputItems.Count();
            }
        }

        public INavigator<IConnectItem> GetPredecessor(int index)
        {
            return new MapNavigator(m_cur.InputItems.ElementAt(index));
        }

        public IEnumerable<INavigator<IConnectItem>> Predecessors
        {
            get
            {
                // The sequence is lazy, so InputItems is read when it is enumerated, not when the
                // property is read.
                return m_cur.InputItems.Select(input => new MapNavigator(input));
            }
        }

        public void MoveBackward(int index)
        {
            // ElementAt re-enumerates InputItems, and an index at or beyond PredecessorCount
            // throws ArgumentOutOfRangeException.
            m_cur = m_cur.InputItems.ElementAt(index);
        }

        public int SuccessorCount
        {
            get
            {
                return m_cur.OutputItems.Count();
            }
        }

        public INavigator<IConnectItem> GetSuccessor(int index)
        {
            return new MapNavigator(m_cur.OutputItems.ElementAt(index));
        }

        public IEnumerable<INavigator<IConnectItem>> Successors
        {
            get
            {
                return m_cur.OutputItems.Select(output => new MapNavigator(output));
            }
        }

        public void MoveForward(int index)
        {
            // The same index rule holds here against SuccessorCount and OutputItems.
            m_cur = m_cur.OutputItems.ElementAt(index);
        }

        #endregion
    }
}
