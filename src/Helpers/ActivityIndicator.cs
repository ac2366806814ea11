using System;

namespace MachineManager.Helpers
{
    /// <summary>
    /// Tells what a window is busy with: each GetDisposable logs its message, and again when it is
    /// disposed.
    /// </summary>
    public class ActivityIndicator
    {
        public double ScaleFactor { get; set; } = 1.0;

        public IDisposable GetDisposable(string message)
        {
            Log.WL("Busy: {0}", message);
            return new Activity(message);
        }

        private class Activity : IDisposable
        {
            private string message;

            public Activity(string message)
            {
                this.message = message;
            }

            public void Dispose()
            {
                if (message == null) return;
                Log.WL("Done: {0}", message);
                message = null;
            }
        }
    }
}
