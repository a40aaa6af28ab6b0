/*
 * Records in memory which user holds each lock, keyed by the lock's ToString text. Claiming and
 * releasing are all-or-nothing: every requested lock is checked first, and the dictionary changes
 * only if none fails. There is no synchronization here, so concurrent callers have to serialize
 * their access.
 */
using System;
using System.Collections.Generic;

namespace SELLELIN.valreNo.CommBase
{
    public class LockManager
    {
        private Dictionary<string, string> currentLocks;

        public LockManager()
        {
            currentLocks = new Dictionary<string, string>();
        }

        /// <summary>
        /// Any held lock counts as a conflict, even one the same user holds, so re-claiming your
        /// own lock fails and names you as owner. The sequence is enumerated twice and must yield
        /// the same locks both times.
        /// </summary>
        public bool ClaimLocks(string username, IEnumerable<Lock> locks, out IList<LockConflict> conflictingLocks)
        {
            conflictingLocks = new List<LockConflict>();

            foreach(Lock l in locks)
            {
                string owner;
                if (currentLocks.TryGetValue(l.ToString(), out owner))
                {
                    LockConflict conflict = new LockConflict(l.Type, l.Name, owner);
                    conflictingLocks.Add(conflict);
                }
            }

            if (conflictingLocks.Count > 0)
                return false;

            // None of the requested locks are in use for any of the
            // desired project, endpoint, or devices.  Lock them all and
            // return success
            foreach (Lock l in locks)
            {
                currentLocks[l.ToString()] = username;
            }

            return true;
        }

        public bool CheckLock(string username, Lock l)
        {
            string owner;
            if (!currentLocks.TryGetValue(l.ToString(), out owner))
                return false;

            return owner == username;
        }

        /// <summary>
        /// Each Lock is rebuilt from its key string, so Lock's string constructor has to accept the
        /// ToString form for listed locks to match claimed ones.
        /// </summary>
        public IList<Lock> ListLocks(string username)
        {
            List<Lock> locks = new List<Lock>();
            foreach (string lockName in currentLocks.Keys)
            {
                if (currentLocks[lockName] == username)
                    locks.Add(new Lock(lockName));
            }

            return locks;
        }

        /// <summary>
        /// requiredLocks collects each lock that is free or held by someone else. A duplicate entry
        /// is harmless, since the second Remove finds nothing.
        /// </summary>
        public bool ReleaseLocks(string username, IEnumerable<Lock> locks, out IList<Lock> requiredLocks)
        {
            requiredLocks = new List<Lock>();

            // Before actually releasing any locks, make sure all
            // the locks are owned by the given username
            foreach (Lock l in locks)
            {
                string lockName = l.ToString();

                string owner;
                if (!currentLocks.TryGetValue(lockName, out owner) ||
                    owner != username)
                {
                    requiredLocks.Add(l);
                }
            }

            if (requiredLocks.Count > 0)
                return false;

            foreach (Lock l in locks)
            {
                currentLocks.Remove(l.ToString());
            }

            return true;
        }
    }
}
