/*
 * Checks that MutexUtility.ExecuteInAMutex, on the named mutex QuataRenCloudInitialize, still runs
 * its action after the previous owner thread ended without releasing the mutex, and that the mutex
 * is released afterwards.
 */
using System;
using System.Threading;
using CloudConnector.Utilities;
using Xunit;

namespace CloudConnector.Tests
{
    public class MutexUtilityTests
    {
        [Fact]
        public void ActionRunsAfterAnAbandonedOwnerAndTheMutexIsReleasedAfterIt()
        {
            using (var mutex = new Mutex(false, "QuataRenCloudInitialize"))
            {
                // This thread takes the mutex and ends without releasing it, which leaves the
                // mutex abandoned for the next waiter.
                var owner = new Thread(() => mutex.WaitOne());
                owner.Start();
                owner.Join();

                var actionRan = false;
                Assert.True(MutexUtility.ExecuteInAMutex(() => actionRan = true, TimeSpan.FromSeconds(5)));
                Assert.True(actionRan);

                var acquiredByAnotherThread = false;
                // A mutex belongs to the thread that holds it, so only another thread can show it
                // was released; it gets the mutex at once only if ExecuteInAMutex let it go.
                var other = new Thread(() =>
                {
                    acquiredByAnotherThread = mutex.WaitOne(0);
                    if (acquiredByAnotherThread)
                    {
                        mutex.ReleaseMutex();
                    }
                });
                other.Start();
                other.Join();
                Assert.True(acquiredByAnotherThread);
            }
        }
    }
}
