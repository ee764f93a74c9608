/*
 * Filters output by level: Debug messages pass only once SetLogLevel(LogLevel.ALL) has been
 * called, while Release always writes. Both end in LogLine with the message level in brackets, for
 * example "[WARNING] text".
 */
namespace Prisatix.MAUI.Native
{
    /// <inheritdoc/>
    /// <remarks>A subclass writes each line where its platform logs.</remarks>
    internal abstract class Logger : ILogger
    {
        /// <summary>
        /// Starts at WARNING, so debug output stays off until SetLogLevel raises it.
        /// </summary>
        private LogLevel logLevel = LogLevel.WARNING;

        /// <inheritdoc/>
        public void Debug(string message)
        {
            Debug(message, LogMessageLevel.INFO);
        }

        /// <inheritdoc/>
        public void Debug(string message, LogMessageLevel level)
        {
            if (logLevel == LogLevel.ALL)
            {
                Release(message, level);
            }
        }

        /// <inheritdoc/>
        public void Release(string message, LogMessageLevel level)
        {
            LogLine($"[{level}] {message}");
        }

        /// <inheritdoc/>
        public void SetLogLevel(LogLevel level)
        {
            logLevel = level;
        }

        protected abstract void LogLine(string message);
    }
}
