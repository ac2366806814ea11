using System;
using System.Threading;

namespace MachineManager.Helpers
{
    /// <summary>
    /// Holds a machine-wide named mutex, so only one instance with the same id runs at a time.
    /// The mutex belongs to the thread that took it, which must also dispose of it.
    /// </summary>
    public class SingleGlobalInstance : IDisposable
    {
        public bool _hasHandle = false;
        private readonly Mutex mutex;

        public SingleGlobalInstance(int timeoutMs, string guid)
        {
            mutex = new Mutex(false, "Global\\" + guid);
            try
            {
                _hasHandle = mutex.WaitOne(timeoutMs, false);
            }
            catch (AbandonedMutexException)
            {
                // An instance that ended without releasing it leaves the mutex to this one.
                _hasHandle = true;
            }

            if (!_hasHandle)
            {
                mutex.Dispose();
                throw new TimeoutException("Timeout waiting for exclusive access on SingleGlobalInstance");
            }
        }

        public void Dispose()
        {
            if (_hasHandle)
            {
                mutex.ReleaseMutex();
                _hasHandle = false;
            }
            mutex.Dispose();
        }
    }
}
