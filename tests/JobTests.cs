/*
 * Checks each public job of the agent from the public call down to the native agent. Each test
 * builds an agent through the AgentTest helpers and drives it through public calls. It then
 * compares the strings the native agent recorded in Recorded, or the text captured from the
 * console, with exact expected values. Some tests clear Recorded after starting so that startup
 * entries stay out of whole-list comparisons, and others compare only the last entries instead.
 * The crash tests read the JSON crash file through the base helpers, which delete it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Prisatix.MAUI.iOS;
using Prisatix.MAUI.Native;
using Xunit;

namespace Prisatix.MAUI.Tests
{
    /// <summary>
    /// One test a job, from the public call down to the native agent.
    /// </summary>
    public class JobTests : AgentTest
    {
        [Fact]
        public void J1_StartFromDictionary_StartsNativeAgentWithConvertedConfiguration()
        {
            Agent agent = NewAgent();
            Dictionary<string, object> configuration = Config();
            // ALL is expected to go into the native configuration as it is and also to turn on
            // managed debug logging, which writes the Start call to the captured console.
            configuration["DTXLogLevel"] = "ALL";

            agent.Start(configuration);

            // The given keys keep their insertion order, and the agent appends
            // DTXCrashReportingEnabled=1 and DTXInstantCrashReportingEnabled=0. With
            // DTXCrashHandlerXamarin absent, the managed crash handler also ends up enabled, as
            // the last assertion checks.
            Assert.Contains("StartupWithConfig {DTXApplicationID=app, DTXBeaconURL=https://beacon.test, DTXLogLevel=ALL, " +
                "DTXCrashReportingEnabled=1, DTXInstantCrashReportingEnabled=0}", Recorded);
            Assert.Contains("Start(System.Collections.Generic.Dictionary", output.ToString());
            Assert.True(IosExceptionHandler.isCrashHandlerEnabled);
        }

        [Fact]
        public void J2_StartFromConfigurationObject_StartsNativeAgentWithItsSettings()
        {
            // Each property maps to a native key: DebugLogging gives DTXLogLevel=ALL,
            // CrashReporting=false gives DTXCrashReportingEnabled=0, CertificateValidation=false
            // is inverted into DTXAllowAnyCert=1, and UserOptIn gives DTXUserOptIn=1. Unlike the
            // dictionary path, no instant-crash key is added.
            NewAgent().Start(new Configuration("app", "https://beacon.test")
            {
                DebugLogging = true,
                CrashReporting = false,
                CertificateValidation = false,
                UserOptIn = true,
            });

            // Comparing the whole list also shows that this start records nothing besides the one
            // startup entry.
            Assert.Equal(new[] { "StartupWithConfig {DTXApplicationID=app, DTXBeaconURL=https://beacon.test, DTXLogLevel=ALL, " +
                "DTXCrashReportingEnabled=0, DTXAllowAnyCert=1, DTXUserOptIn=1}" }, Recorded);
        }

        [Fact]
        public void J3_PrisatixPlist_StartsAgentWithItsLogLevelAndCrashHandler()
        {
            // The plist names the application and turns on the managed crash handler. Constructing
            // the agent therefore starts it from the plist before Start is ever called.
            WritePlist("<key>DTXApplicationID</key><string>app</string><key>DTXBeaconURL</key><string>https://beacon.test</string>" +
                "<key>DTXLogLevel</key><string>FINEST</string><key>DTXCrashHandlerXamarin</key><true/>");

            Agent agent = NewAgent();
            // This explicit Start is expected to log an already-started warning and record no
            // StartupWithConfig, because the plist start has already happened.
            agent.Start(Config());

            Assert.True(agent.isAgentStarted);
            Assert.True(IosExceptionHandler.isCrashHandlerEnabled);
            Assert.Contains("EnableCrashReportingWithReport True", Recorded);
            Assert.DoesNotContain(Recorded, item => item.StartsWith("StartupWithConfig"));
            Assert.Contains("[WARNING] Prisatix.MAUI.Agent Start: Prisatix already started!", output.ToString());
            // While the handler is on, a faulted task collected unobserved writes the crash file.
            // After crash reporting is opted out through privacy options, the same sequence writes
            // nothing.
            Assert.True(UnobservedTaskExceptionWritesCrashFile());
            agent.ApplyUserPrivacyOptions(new UserPrivacyOptions(DataCollectionLevel.UserBehavior, false));
            Assert.False(UnobservedTaskExceptionWritesCrashFile());
        }

        [Fact]
        public void J4_UserActions_AreRecordedWithParentEventsValuesAndErrors()
        {
            Agent agent = StartedAgent();
            // Clearing drops the startup entries so that the exact list below holds only the
            // action calls.
            Recorded.Clear();

            IActionBinding action = agent.EnterAction("Load");
            // A child action is recorded with its own number and with its parent's name and
            // number, here #2 in Load #1.
            IActionBinding child = action.EnterAction("Parse");
            action.ReportEvent("clicked");
            // Each overload is recorded with the type the value was passed as: the int 3 as long,
            // 0.5 as double and the text as string.
            action.ReportValue("count", 3);
            action.ReportValue("ratio", 0.5);
            action.ReportValue("mode", "fast");
            action.ReportError("failed", 42);
            // The tag taken from an action ends in 1, while the agent-level tag in J5 ends in 0.
            string tag = action.GetRequestTag(Url);
            child.Cancel();
            action.LeaveAction();
            // Calls after LeaveAction are dropped, so the expected list ends at LeaveAction Load
            // with no entry for this event.
            action.ReportEvent("after leave");

            Assert.Equal(new[]
            {
                "EnterAction Load #1", "EnterAction Parse #2 in Load #1", "Load: ReportEvent clicked",
                "Load: ReportValue count=3 (long)", "Load: ReportValue ratio=0.5 (double)", "Load: ReportValue mode=fast (string)",
                "Load: ReportError failed=42", "CancelAction Parse", "LeaveAction Load",
            }, Recorded);
            Assert.Equal("app_1_1", tag);
            Assert.False(action.IsActionOpen());
        }

        [Fact]
        public void J5_WebRequest_IsTaggedAndTimedWithStatusAndSizes()
        {
            Agent agent = StartedAgent();
            Recorded.Clear();

            // The tag is fetched first so that both timings can be created with it. The header
            // name the agent returns is a fixed string.
            string tag = agent.GetRequestTag(Url);
            IWebRequestTiming timing = agent.GetWebRequestTiming(tag, Url);
            timing.StartWebRequestTiming();
            timing.StopWebRequestTiming(Url, 404, "Not Found");
            // This second timing is stopped without being started. It still records a stop line,
            // this time with the sent and received byte counts, and no start line.
            agent.GetWebRequestTiming(tag, Url).StopWebRequestTiming(Url, 200, "OK", 10, 2000);

            Assert.Equal("app_1_0", tag);
            Assert.Equal("x-prisatix", agent.GetRequestTagHeader());
            Assert.Equal(new[]
            {
                $"WebRequestTiming start {Url} tag app_1_0", $"WebRequestTiming stop {Url} status 404",
                $"WebRequestTiming stop {Url} status 200, sent 10, received 2000",
            }, Recorded);
        }

        /// <summary>
        /// Each level is applied with crash opt-in set to true and must come back unchanged from
        /// GetUserPrivacyOptions.
        /// </summary>
        [Theory]
        [InlineData(DataCollectionLevel.Off)]
        [InlineData(DataCollectionLevel.Performance)]
        [InlineData(DataCollectionLevel.UserBehavior)]
        public void J6_PrivacyOptions_AreReadBackAsApplied(DataCollectionLevel level)
        {
            Agent agent = StartedAgent();

            agent.ApplyUserPrivacyOptions(new UserPrivacyOptions(level, true));
            UserPrivacyOptions options = agent.GetUserPrivacyOptions();

            Assert.Equal(level, options.DataCollectionLevel);
            Assert.True(options.CrashReportingOptedIn);
        }

        [Fact]
        public void J7_UserTagAndLocation_AreRecorded()
        {
            Agent agent = StartedAgent();

            agent.IdentifyUser("jane");
            agent.SetGPSLocation(48.5, 14.25);

            // Only the last two entries are compared because Recorded still holds the startup
            // entries from StartedAgent.
            Assert.Equal(new[] { "IdentifyUser jane", "SetGpsLocation <48.5,14.25>" }, Recorded.TakeLast(2));
        }

        [Fact]
        public void J8_Events_AreRecordedWithConvertedAttributes()
        {
            Agent agent = StartedAgent();
            // The values exercise each conversion: true becomes 1, arrays print in brackets and
            // nest recursively, and the inner false becomes 0.
            Dictionary<string, object> attributes = new Dictionary<string, object>
            {
                { "name", "cart" }, { "items", 2 }, { "express", true }, { "codes", new object[] { "a", new[] { false } } },
            };

            agent.SendEvent("checkout", attributes);
            // Both calls receive the same dictionary, so their attribute text must match exactly.
            agent.SendBizEvent("com.shop.order", attributes);

            Assert.Equal(new[]
            {
                "SendEvent checkout {name=cart, items=2, express=1, codes=[a, [0]]}",
                "SendBizEvent com.shop.order {name=cart, items=2, express=1, codes=[a, [0]]}",
            }, Recorded.TakeLast(2));
        }

        [Fact]
        public void J9_CrashAndErrorReports_AreRecordedWithPlatformType()
        {
            Agent agent = StartedAgent();
            Recorded.Clear();

            // Each ReportCrash is followed by an EndVisit entry that names the next visit, 2 and
            // then 3, while ReportError ends no visit. The bool argument picks the platform type:
            // Custom for true and Native for false.
            agent.ReportCrash("Boom", "null", "at A", true);
            agent.ReportCrash("NativeBoom", "signal", "at B", false);
            agent.ReportError("Oops", "7", "bad input", "at C");

            Assert.Equal(new[]
            {
                "ReportCrash DTXActionPlatformTypeCustom Boom: null at at A", "EndVisit, visit 2 begins",
                "ReportCrash DTXActionPlatformTypeNative NativeBoom: signal at at B", "EndVisit, visit 3 begins",
                "ReportError DTXActionPlatformTypeCustom Oops=7: bad input at at C",
            }, Recorded);
        }

        [Fact]
        public void J10_UnhandledExceptions_AreWrittenAsJsonCrashFile()
        {
            // The AggregateException has no inner exceptions, and the crash name is still the type
            // name.
            JsonElement taskCrash = CrashFileAfter(handler =>
                handler.TaskSchedulerUnobservedTaskException(null, new UnobservedTaskExceptionEventArgs(new AggregateException())));
            // Thrown supplies an exception that was really thrown, so its stack trace names that
            // method.
            JsonElement crash = CrashFileAfter(handler =>
                handler.CurrentDomainUnhandledException(null, new UnhandledExceptionEventArgs(Thrown(), false)));

            Assert.Equal("System.AggregateException", taskCrash.GetProperty("crashName").GetString());
            // The crash file must hold exactly these four properties. Ordering by name makes the
            // check independent of the order in which they were written.
            Assert.Equal(new[] { "crashName", "reason", "stacktrace", "technologyType" },
                crash.EnumerateObject().Select(property => property.Name).OrderBy(name => name));
            Assert.Equal("System.InvalidOperationException", crash.GetProperty("crashName").GetString());
            Assert.Equal("no stock", crash.GetProperty("reason").GetString());
            Assert.Contains(nameof(Thrown), crash.GetProperty("stacktrace").GetString());
        }

        /// <summary>
        /// Throwing and catching gives the exception a stack trace, which an exception that is only
        /// constructed lacks.
        /// </summary>
        private static Exception Thrown()
        {
            try
            {
                throw new InvalidOperationException("no stock");
            }
            catch (Exception e)
            {
                return e;
            }
        }

        [Fact]
        public void J11_SessionControl_ShutdownLetsAgentStartAgainOnceNativeStopFinished()
        {
            // This test uses the shared Agent.Instance rather than NewAgent.
            Agent agent = Agent.Instance;
            agent.Start(Config());
            agent.EndVisit();
            agent.FlushEvents();
            agent.Shutdown();

            agent.Start(Config());
            // The count here is still 1, so the Start issued right after Shutdown recorded no
            // startup. The next Start does record one, bringing the total to 2.
            int startsDuringStop = Recorded.Count(item => item.StartsWith("StartupWithConfig"));
            agent.Start(Config());
            agent.Shutdown();
            agent.FlushEvents();

            Assert.Equal(1, startsDuringStop);
            Assert.Equal(2, Recorded.Count(item => item.StartsWith("StartupWithConfig")));
            Assert.Contains("EndVisit, visit 2 begins", Recorded);
            // Two stopped entries match the two Shutdown calls.
            Assert.Equal(2, Recorded.Count(item => item == "stopped"));
        }
    }
}
