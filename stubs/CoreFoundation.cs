// Stand-in for Apple's unified logging (iOS only): OSLog writes each message as one line on
// standard output.
using System;

namespace CoreFoundation
{
    public enum OSLogLevel
    {
        Info,
    }

    public class OSLog
    {
        public static OSLog Default { get; } = new OSLog();

        public void Log(OSLogLevel level, string message)
        {
            Console.WriteLine(message);
        }
    }
}
