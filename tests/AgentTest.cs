using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading.Tasks;
using Prisatix.MAUI.iOS;
using Prisatix.MAUI.Native;
using Xunit;
using NativeAgent = Prisatix.MAUI.Binding.iOS.Prisatix;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Prisatix.MAUI.Tests
{
    /// <summary>
    /// Captures standard output and starts each test with a newly launched native agent; turns
    /// off the crash handler that a test leaves on.
    /// </summary>
    public abstract class AgentTest : IDisposable
    {
        protected const string Url = "https://shop.test/orders";

        protected readonly StringWriter output = new StringWriter();
        private readonly TextWriter console = Console.Out;

        protected AgentTest()
        {
            Console.SetOut(output);
            NativeAgent.Reset();
        }

        protected static List<string> Recorded => NativeAgent.Recorded;

        /// <summary>
        /// An agent built as Agent.Instance builds it.
        /// </summary>
        internal static Agent NewAgent()
        {
            ILogger logger = new IOSLogger();
            return new Agent(new AgentBinding(logger), logger);
        }

        internal static Agent StartedAgent()
        {
            Agent agent = NewAgent();
            agent.Start(Config());
            return agent;
        }

        protected static Dictionary<string, object> Config() => new Dictionary<string, object>
        {
            { "DTXApplicationID", "app" },
            { "DTXBeaconURL", "https://beacon.test" },
        };

        protected static void WritePlist(string entries)
        {
            File.WriteAllText("Prisatix.plist",
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?><plist version=\"1.0\"><dict>" + entries + "</dict></plist>");
        }

        /// <summary>
        /// The crash file that a registered handler writes for the exception raised, read and
        /// removed.
        /// </summary>
        internal static JsonElement CrashFileAfter(Action<IosExceptionHandler> raise)
        {
            IosExceptionHandler handler = new IosExceptionHandler(new IOSLogger());
            handler.RegisterCrashListener();
            try
            {
                raise(handler);
                return JsonDocument.Parse(File.ReadAllText(CrashFile)).RootElement;
            }
            finally
            {
                handler.DisableCrashListener();
                File.Delete(CrashFile);
            }
        }

        /// <summary>
        /// Whether a task exception that nobody observes reaches a subscribed crash handler, which
        /// writes the crash file; the file is removed.
        /// </summary>
        internal static bool UnobservedTaskExceptionWritesCrashFile()
        {
            FaultTask();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            bool written = File.Exists(CrashFile);
            File.Delete(CrashFile);
            return written;
        }

        private static string CrashFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Resources),
            "Application Support", "DTXExternalCrashes", "PrisatixXamarinCrash.txt");

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void FaultTask() => Task.FromException(new InvalidOperationException("unobserved"));

        public void Dispose()
        {
            File.Delete("Prisatix.plist");
            if (IosExceptionHandler.isCrashHandlerEnabled)
            {
                new IosExceptionHandler(new IOSLogger()).DisableCrashListener();
            }

            NativeAgent.Reset();
            Console.SetOut(console);
        }
    }
}
