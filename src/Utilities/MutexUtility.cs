using System;
using System.ServiceModel.Channels;
using System.Threading;

namespace CloudConnector.Utilities
{
    public static class MutexUtility
    {
        /// <summary>
        /// Waits for the mutex and then executes the function
        /// </summary>
        /// <param name="actionToExecute">The action to execute while being in the mutex</param>
        /// <param name="timeout">How long we wait for the mutex</param>
        /// <returns>If we could enter the mutex and execute the code</returns>
        public static bool ExecuteInAMutex(Func<bool> actionToExecute, TimeSpan timeout)
        {
            try
            {
                using (var mutex = new Mutex(false, "QuataRenCloudInitialize"))
                {
                    // Wait in case another instance of the client singleton is currently creating everything for the first time 
                    bool acquired;
                    try
                    {
                        acquired = mutex.WaitOne(timeout);
                    }
                    catch (AbandonedMutexException)
                    {
                        // The previous owner ended without releasing it; the mutex is ours now
                        acquired = true;
                    }
                    if (acquired == false)
                    {
                        // Mutex not aquired, abort
                        return false;
                    }
                    
                    try
                    {
                        return actionToExecute();
                    }
                    finally
                    {
                        mutex.ReleaseMutex();
                    }
                }
            }
            catch (Exception e)
            {
                EDTracing.TraceError("Error while executing code in mutex. Exception: {0}", e);
                return false;
            }
        }
    }
}
