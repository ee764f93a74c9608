namespace Prisatix.MAUI.Native
{
    /// <summary>
    /// The level of one message, shown in its line.
    /// </summary>
    internal enum LogMessageLevel
    {
        INFO,
        WARNING,
    }
}
