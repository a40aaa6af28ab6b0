/*
 * Walks the graph of user functoids held in a Config. A functoid's successors are the user
 * functoids whose type names appear among its own map entries. Its predecessors are the user
 * functoids whose maps contain an entry naming it. The navigator keeps one mutable cursor, which
 * only MoveForward and MoveBackward change; the Get and sequence members return new navigators
 * instead. Every query re-reads Config.UserFunctoids, so counts and indexes reflect the config as
 * it is at call time.
 */
using SELLELIN.Tools;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Functoids;
using System.Collections.Generic;
using System.Linq;

namespace SELLELIN.valreNo.ConfigTool.Mapper.Services
{
    public class FunctoidNavigator : INavigator<NavigableUserFunctoid>
    {
        private Config m_config;

        public FunctoidNavigator(Config config, NavigableUserFunctoid start)
        {
            m_config = config;
            m_cur = start;
        }

        #region INavigator

        public bool IsVisited { get; set; }

        private NavigableUserFunctoid m_cur;
        public NavigableUserFunctoid Current { get { return m_cur; } }

        public TraversalDirection SupportedTraversalDirection { get { return TraversalDirection.INBOUND_AND_OUTBOUND; } }

        public int PredecessorCount
        {
            get
            {
                // Each user functoid is counted once, however many of its entries name the current
                // one, because ParentFunctoids filters with Any.
                return ParentFunctoids.Count();
            }
        }

        public INavigator<NavigableUserFunctoid> GetPredecessor(int index)
        {
            // This is inefficient...
            return ParentFunctoids.ElementAt(index).GetNavigator();
        }

        public IEnumerable<INavigator<NavigableUserFunctoid>> Predecessors
        {
            get
            {
                return ParentFunctoids.Select(functoid => new FunctoidNavigator(m_config, functoid));
            }
        }

        public void MoveBackward(int index)
        {
            // The index follows the enumeration order of ParentFunctoids.
            m_cur = ParentFunctoids.ElementAt(index);
        }

        public int SuccessorCount
        {
            get
            {
                // This counts map entries, not distinct types, so two entries of one user functoid
                // type add two. That matches ChildFunctoids, which yields one navigable per entry.
                // Entries whose type name is not a key of UserFunctoids are skipped in both.
                return m_cur.Functoid.map.FunctoidEntries.Count(entry => m_config.UserFunctoids.ContainsKey(entry.TypeName));
            }
        }

        public INavigator<NavigableUserFunctoid> GetSuccessor(int index)
        {
            // This is inefficient...
            return ChildFunctoids.ElementAt(index).GetNavigator();
        }

        public IEnumerable<INavigator<NavigableUserFunctoid>> Successors
        {
            get
            {
                return ChildFunctoids.Select(functoid => new FunctoidNavigator(m_config, functoid));
            }
        }

        public void MoveForward(int index)
        {
            // The index follows ChildFunctoids order, which is the order of the current map's
            // entries.
            m_cur = ChildFunctoids.ElementAt(index);
        }

        #endregion

        private IEnumerable<NavigableUserFunctoid> ChildFunctoids
        {
            get
            {
                return m_cur.Functoid.map.FunctoidEntries
                    .Where(entry => m_config.UserFunctoids.ContainsKey(entry.TypeName))
                    .Select(entry => GetNavigable(m_config.UserFunctoids[entry.TypeName]));
            }
        }

        private IEnumerable<NavigableUserFunctoid> ParentFunctoids
        {
            get
            {
                // Each call scans every user functoid and its entries, so a predecessor lookup
                // costs a pass over the whole config.
                return m_config.UserFunctoids.Values
                    .Where(userFunc => userFunc.map.FunctoidEntries.Any(entry => entry.TypeName == ((IFunctoidType)m_cur.Functoid).Name))
                    .Select(userFunc => GetNavigable(userFunc));
            }
        }

        private NavigableUserFunctoid GetNavigable(UserFunctoid functoid)
        {
            // The config is passed on so that navigators built from the result search the same
            // Config.
            return new NavigableUserFunctoid(m_config, functoid);
        }
    }
}
