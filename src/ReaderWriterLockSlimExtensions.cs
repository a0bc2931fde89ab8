using System;
using System.Threading;

namespace Usuals
{
    public static class ReaderWriterLockSlimExtensions
    {

        /// <summary>
        /// Executes specified action (acts as a whole transaction) in the lock synchronously. Lock will be released
        /// regardless method exits normaly or raise an exeption.
        /// </summary>
        /// <param name="_lock">Lock to be entered</param>
        /// <param name="_action">Action to be done</param>
        /// <exception cref="System.Threading.LockRecursionException">Throw when recursive locking of lock is not supported.</exception>
        public static void ExecuteWithReadLock(this ReaderWriterLockSlim _lock, Action _action)
        {
            if (_action == null)
            {
                throw new System.ArgumentNullException("_action");
            }

            // The lock is entered outside the try. If entering throws, the finally never tries to
            // exit a lock that is not held.
            _lock.EnterReadLock();
            try
            {
                _action();
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Executes specified action (acts as a whole transaction) in the lock synchronously. Lock will be released regardless method exits normaly or raise an exeption.
        /// </summary>
        /// <param name="_lock">Lock to be entered</param>
        /// <param name="_action">Action to be done</param>
        /// <exception cref="System.Threading.LockRecursionException">Throw when recursive locking of lock is not supported (in LockRecursionPolicy mode).</exception>
        public static void ExecuteWithWriteLock(this ReaderWriterLockSlim _lock, Action _action)
        {
            if (_action == null)
            {
                throw new System.ArgumentNullException("_action");
            }

            // Entering the write lock while this thread holds a read lock throws
            // LockRecursionException under the default NoRecursion policy.
            _lock.EnterWriteLock();
            try
            {
                _action();
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Executes specified action (acts as a whole transaction) in the lock synchronously. Lock will be released regardless method exits normaly or raise an exeption.
        /// </summary>
        /// <param name="_lock">Lock to be entered</param>
        /// <param name="_action">Action to be done</param>
        /// <exception cref="System.Threading.LockRecursionException">Throw when recursive locking of lock is not supported (in LockRecursionPolicy mode).</exception>
        public static void ExecuteWithUpgradeableReadLock(this ReaderWriterLockSlim _lock, Action _action)
        {
            if (_action == null)
            {
                throw new System.ArgumentNullException("_action");
            }

            // Only one thread at a time can hold the upgradeable lock. Other upgradeable callers
            // block, but readers still enter.
            _lock.EnterUpgradeableReadLock();
            try
            {
                _action();
            }
            finally
            {
                _lock.ExitUpgradeableReadLock();
            }
        }
    }
}
