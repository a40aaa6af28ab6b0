/*
 * Tracks which user holds each lock in one dictionary keyed by the lock's string form, so a lock
 * has at most one holder. Sets of locks are claimed or released all or nothing, and every method
 * takes the acting username.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace SELLELIN.valreNo.EditModel.EditCommands
{
    public class LockManager
    {
        private Dictionary<string, string> currentLocks;

        public LockManager()
        {
            currentLocks = new Dictionary<string, string>();
        }

        /// <summary>
        /// The first pass records a conflict for each requested lock already in the table, whoever
        /// holds it. So a user asking again for a lock they own gets a conflict naming themselves.
        /// Only when there are no conflicts does the second pass record every lock. The sequence is
        /// read twice and must yield the same items both times.
        /// </summary>
        public bool ClaimLocks(string username, IEnumerable<Lock> locks, out IList<LockConflict> conflictingLocks)
        {
            conflictingLocks = new List<LockConflict>();

            foreach (Lock l in locks)
            {
                string conflictingUser;
                if (currentLocks.TryGetValue(l.ToString(), out conflictingUser))
                {
                    LockConflict conflict = new LockConflict(l.Type, l.Name, conflictingUser);
                    conflictingLocks.Add(conflict);
                }
            }

            if (conflictingLocks.Count > 0)
            {
                return false;
            }
            foreach (Lock l in locks)
            {
                currentLocks[l.ToString()] = username;
            }

            return true;
        }

        public bool CheckLock(string username, Lock l)
        {
            string lockUser;
            if (!currentLocks.TryGetValue(l.ToString(), out lockUser))
            {
                return false;
            }
            return (lockUser == username);
        }

        /// <summary>
        /// Rebuilds Lock objects from the stored key strings through the string constructor.
        /// </summary>
        public IList<Lock> ListLocks(string username)
        {
            List<Lock> userLocks = new List<Lock>();

            foreach (string lockStr in currentLocks.Keys)
            {
                if (currentLocks[lockStr] == username)
                {
                    userLocks.Add(new Lock(lockStr));
                }
            }

            return userLocks;
        }

        /// <summary>
        /// Every requested lock must be held by this user. Otherwise requiredLocks lists the ones
        /// that are not, and nothing is released.
        /// </summary>
        public bool ReleaseLocks(string username, IEnumerable<Lock> locks, out IList<Lock> requiredLocks)
        {
            requiredLocks = new List<Lock>();

            foreach(Lock l in locks)
            {
                string lockStr = l.ToString();

                string lockUser;
                if (!currentLocks.TryGetValue(lockStr, out lockUser)
                 || lockUser != username)
                {
                    requiredLocks.Add(l);
                }
            }

            if (requiredLocks.Count > 0)
            {
                return false;
            }
            foreach (Lock l in locks)
            {
                currentLocks.Remove(l.ToString());
            }

            return true;
        }
    }
}
