using System;
using System.Diagnostics;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// Process-wide logger: one line a call, with time, level, class, method and message, written
    /// through System.Diagnostics.Trace so the host's trace listeners decide where it goes.
    /// </summary>
    public class Logger
    {
        private static readonly Logger _sInstance = new Logger();
        private Logger()
        {

        }
        public static Logger Instance => _sInstance;
        public void Debug(string className, string methodName, string message)
        {
            Write("DEBUG", className, methodName, message);
        }
        public void Info(string className, string methodName, string message)
        {
            Write("INFO", className, methodName, message);
        }
        public void Error(string className, string methodName, string message)
        {
            Write("ERROR", className, methodName, message);
        }
        private void Write(string level, string className, string methodName, string message)
        {
            Trace.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {className}.{methodName}: {message}");
        }
    }
}
