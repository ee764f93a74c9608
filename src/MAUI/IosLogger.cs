/*
 * Writes each line that the base Logger passes down to the default system log at Info level,
 * whatever the message's own level.
 */
using Prisatix.MAUI.Native;
using CoreFoundation;

namespace Prisatix.MAUI
{
    internal class IOSLogger : Logger
    {
        protected override void LogLine(string message)
        {
            OSLog.Default.Log(OSLogLevel.Info, message);
        }
    }
}
