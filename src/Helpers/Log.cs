using System;

namespace MachineManager.Helpers
{
    /// <summary>
    /// Writes timestamped lines: messages to standard output, errors to standard error.
    /// WL and ER are the short names of WriteLine and Error.
    /// </summary>
    public static class Log
    {
        private static readonly object writeLock = new object();

        public static void WriteLine(string format, params object[] args)
        {
            Write(Console.Out, format, args);
        }

        public static void WL(string format, params object[] args)
        {
            WriteLine(format, args);
        }

        public static void Error(string format, params object[] args)
        {
            Write(Console.Error, "ERROR: " + format, args);
        }

        public static void ER(string format, params object[] args)
        {
            Error(format, args);
        }

        private static void Write(System.IO.TextWriter writer, string format, object[] args)
        {
            // A message passed without arguments is written as it is, so braces in it are no format
            // items.
            string message = args == null || args.Length == 0 ? format : string.Format(format, args);
            lock (writeLock)
            {
                writer.WriteLine("[{0:yyyy-MM-dd HH:mm:ss.fff}] {1}", DateTime.Now, message);
            }
        }
    }
}
