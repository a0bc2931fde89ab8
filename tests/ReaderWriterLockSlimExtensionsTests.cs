/*
 * Runs one theory over the three lock helpers, each paired with the ReaderWriterLockSlim property
 * that reports its lock mode. For each helper it checks that the lock is held while the action
 * runs and released afterwards, also when the action throws. It also checks that a null action is
 * rejected.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace Usuals.Tests
{
    public class ReaderWriterLockSlimExtensionsTests
    {
        /// <summary>
        /// Each row is a helper and its matching held check; xUnit passes them as the theory's two
        /// parameters.
        /// </summary>
        public static IEnumerable<object[]> Locks()
        {
            yield return new object[] { new Action<ReaderWriterLockSlim, Action>(ReaderWriterLockSlimExtensions.ExecuteWithReadLock), new Func<ReaderWriterLockSlim, bool>(rw_lock => rw_lock.IsReadLockHeld) };
            yield return new object[] { new Action<ReaderWriterLockSlim, Action>(ReaderWriterLockSlimExtensions.ExecuteWithWriteLock), new Func<ReaderWriterLockSlim, bool>(rw_lock => rw_lock.IsWriteLockHeld) };
            yield return new object[] { new Action<ReaderWriterLockSlim, Action>(ReaderWriterLockSlimExtensions.ExecuteWithUpgradeableReadLock), new Func<ReaderWriterLockSlim, bool>(rw_lock => rw_lock.IsUpgradeableReadLockHeld) };
        }

        [Theory]
        [MemberData(nameof(Locks))]
        public void HoldsTheLockInsideAndReleasesItAfter(Action<ReaderWriterLockSlim, Action> _execute, Func<ReaderWriterLockSlim, bool> _is_held)
        {
            var rw_lock = new ReaderWriterLockSlim();
            var held_inside = false;

            // The flag is read inside the action because the held properties report only on the
            // current thread and only while the lock is entered.
            _execute(rw_lock, () => held_inside = _is_held(rw_lock));
            Assert.True(held_inside);
            Assert.False(_is_held(rw_lock));

            // The action's exception must reach the caller as it is, and the lock must still be
            // released afterwards.
            Assert.Throws<InvalidOperationException>(() => _execute(rw_lock, () => { throw new InvalidOperationException(); }));
            Assert.False(_is_held(rw_lock));

            Assert.Throws<ArgumentNullException>(() => _execute(rw_lock, null));
        }
    }
}
