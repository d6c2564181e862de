using System.Diagnostics;

namespace Torritix.SupportAssist.Client.Logger
{
    /// <summary>
    /// Hands out loggers that write through System.Diagnostics.Trace.
    /// </summary>
    public static class LogManager
    {
        /// <summary>
        /// Gets a logger whose lines carry the name of the given type.
        /// </summary>
        /// <param name="type">Type that logs.</param>
        /// <returns>The logger.</returns>
        public static ILogger GetLogger(Type type)
        {
            return new TraceLogger(type.Name);
        }

        private sealed class TraceLogger : ILogger
        {
            private readonly string _typeName;

            public TraceLogger(string typeName)
            {
                _typeName = typeName;
            }

            public void Debug(string message) => Write("DEBUG", message);

            public void Info(string message) => Write("INFO", message);

            public void Error(string message) => Write("ERROR", message);

            private void Write(string level, string message)
            {
                Trace.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {_typeName}: {message}");
            }
        }
    }
}
