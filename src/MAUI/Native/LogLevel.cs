namespace Prisatix.MAUI.Native
{
    /// <summary>
    /// How much a logger writes: from WARNING, where it starts, only release messages; at ALL
    /// debug messages too.
    /// </summary>
    internal enum LogLevel
    {
        WARNING,
        ALL,
    }
}
