namespace Prisatix.MAUI.Native
{
    /// <summary>
    /// The agent's own log.
    /// </summary>
    internal interface ILogger
    {
        /// <summary>
        /// Writes an INFO message, only at LogLevel.ALL.
        /// </summary>
        void Debug(string message);

        /// <summary>
        /// Writes a message of the given level, only at LogLevel.ALL.
        /// </summary>
        void Debug(string message, LogMessageLevel level);

        /// <summary>
        /// Writes a message of the given level, whatever the log level.
        /// </summary>
        void Release(string message, LogMessageLevel level);

        void SetLogLevel(LogLevel level);
    }
}
