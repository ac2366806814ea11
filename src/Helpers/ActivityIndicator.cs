using System;
using System.Collections.Generic;

namespace MachineManager.Helpers
{
    /// <summary>
    /// Tracks what a window is busy with: each GetDisposable adds its message until it is disposed.
    /// </summary>
    public class ActivityIndicator
    {
        private readonly List<string> messages = new List<string>();

        public double ScaleFactor { get; set; } = 1.0;

        public IDisposable GetDisposable(string message)
        {
            lock (messages)
            {
                messages.Add(message);
            }
            Log.WL("Busy: {0}", message);
            return new Activity(this, message);
        }

        private void End(string message)
        {
            lock (messages)
            {
                messages.Remove(message);
            }
            Log.WL("Done: {0}", message);
        }

        private class Activity : IDisposable
        {
            private ActivityIndicator indicator;
            private readonly string message;

            public Activity(ActivityIndicator indicator, string message)
            {
                this.indicator = indicator;
                this.message = message;
            }

            public void Dispose()
            {
                indicator?.End(message);
                indicator = null;
            }
        }
    }
}
