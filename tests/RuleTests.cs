/*
 * Checks the rules the jobs rest on. These cover validation and log levels in Start, how the
 * crash-handler key rewrites the native configuration, and starting from a Prisatix.plist written
 * by the base class. They also cover conversion of managed values into a native dictionary, the
 * length limits in the JSON crash file, the silence of closed actions, and the privacy switch for
 * the managed crash handler. Tests assert on Recorded entries, captured console text or the static
 * isCrashHandlerEnabled flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Foundation;
using Prisatix.MAUI.iOS;
using Prisatix.MAUI.iOS.Util;
using Prisatix.MAUI.Native;
using Xunit;

namespace Prisatix.MAUI.Tests
{
    /// <summary>
    /// The rules that the jobs rest on.
    /// </summary>
    public class RuleTests : AgentTest
    {
        /// <summary>
        /// This console text appears only when managed debug logging is on, so its presence tells
        /// whether a log level raised logging.
        /// </summary>
        private const string DebugStartLine = "Start(System.Collections.Generic.Dictionary";

        // Agent.Start's checks

        [Theory]
        [InlineData("DTXApplicationID", null)]
        [InlineData("DTXBeaconURL", " ")]
        public void Start_WithoutApplicationIdOrBeaconUrl_Throws(string key, string value)
        {
            Dictionary<string, object> configuration = Config();
            configuration.Remove(key);
            // The null case leaves the key removed, and the other case replaces it with blank
            // text. Both must throw before any startup reaches the native agent.
            if (value != null)
            {
                configuration[key] = value;
            }

            Assert.Throws<NotSupportedException>(() => NewAgent().Start(configuration));
            Assert.DoesNotContain(Recorded, item => item.StartsWith("StartupWithConfig"));
        }

        [Theory]
        [InlineData("FINER", true)]
        [InlineData("INFO", false)]
        public void Start_ListedLogLevelsRaiseManagedLogging(string logLevel, bool raised)
        {
            Dictionary<string, object> configuration = Config();
            configuration["DTXLogLevel"] = logLevel;

            // FINER is expected to raise managed logging and INFO not to, judged only by the Start
            // line in the console.
            NewAgent().Start(configuration);

            Assert.Equal(raised, output.ToString().Contains(DebugStartLine));
        }

        [Fact]
        public void Start_WithNonStringLogLevel_WarnsAndStarts()
        {
            Dictionary<string, object> configuration = Config();
            // An integer where text is expected makes Start log a warning and leave debug logging
            // off, yet the native agent still starts.
            configuration["DTXLogLevel"] = 5;

            NewAgent().Start(configuration);

            Assert.Contains("[WARNING] Prisatix.MAUI.Agent Start: Prisatix iOS Agent logging set to WARNING!", output.ToString());
            Assert.DoesNotContain(DebugStartLine, output.ToString());
            Assert.Contains(Recorded, item => item.StartsWith("StartupWithConfig"));
        }

        [Fact]
        public void Start_WithCrashHandlerOff_DisablesHandlerAndKeepsCrashReportingAsGiven()
        {
            // The handler is registered first so that the test can see Start switch it off.
            new IosExceptionHandler(new IOSLogger()).RegisterCrashListener();
            Dictionary<string, object> configuration = Config();
            configuration["DTXCrashHandlerXamarin"] = false;

            NewAgent().Start(configuration);

            Assert.False(IosExceptionHandler.isCrashHandlerEnabled);
            // With the handler off, the key passes through as 0 and instant reporting is still set
            // to 0, but no DTXCrashReportingEnabled is added.
            Assert.Contains("StartupWithConfig {DTXApplicationID=app, DTXBeaconURL=https://beacon.test, DTXCrashHandlerXamarin=0, " +
                "DTXInstantCrashReportingEnabled=0}", Recorded);
        }

        [Fact]
        public void Start_WithCrashHandlerOn_ForcesCrashReportingOnAndInstantOff()
        {
            Dictionary<string, object> configuration = Config();
            configuration["DTXCrashHandlerXamarin"] = true;
            configuration["DTXCrashReportingEnabled"] = false;
            // When the handler key is true, both given crash values are overridden: reporting
            // becomes 1 and instant reporting becomes 0.
            configuration["DTXInstantCrashReportingEnabled"] = true;

            NewAgent().Start(configuration);

            Assert.True(IosExceptionHandler.isCrashHandlerEnabled);
            Assert.Contains("StartupWithConfig {DTXApplicationID=app, DTXBeaconURL=https://beacon.test, DTXCrashHandlerXamarin=1, " +
                "DTXCrashReportingEnabled=1, DTXInstantCrashReportingEnabled=0}", Recorded);
        }

        [Fact]
        public void Start_Repeated_IsIgnored()
        {
            Agent agent = StartedAgent();
            Dictionary<string, object> other = Config();
            other["DTXApplicationID"] = "other";

            // A second Start with another application ID changes nothing: only one startup is
            // recorded and the tag still begins with app.
            agent.Start(other);

            Assert.Single(Recorded, item => item.StartsWith("StartupWithConfig"));
            Assert.Equal("app_1_0", agent.GetRequestTag(Url));
        }

        // The Prisatix.plist

        [Theory]
        [InlineData("", true)]
        [InlineData("<key>DTXAutoStart</key><integer>1</integer>", true)]
        [InlineData("<key>DTXAutoStart</key><false/>", false)]
        public void Plist_AutoStartUnlessDisabled(string autoStart, bool started)
        {
            // An empty string leaves the key out and the agent still starts. An integer 1 also
            // counts as on, and only false stops construction from starting the agent.
            WritePlist("<key>DTXApplicationID</key><string>app</string>" + autoStart);

            Assert.Equal(started, NewAgent().isAgentStarted);
        }

        [Fact]
        public void Plist_WithoutCrashHandlerKey_DisablesHandler()
        {
            // The handler is registered first, so the test shows that a plist without
            // DTXCrashHandlerXamarin turns it off at construction, with no EnableCrashReporting
            // call made.
            new IosExceptionHandler(new IOSLogger()).RegisterCrashListener();
            WritePlist("<key>DTXApplicationID</key><string>app</string>");

            NewAgent();

            Assert.False(IosExceptionHandler.isCrashHandlerEnabled);
            Assert.DoesNotContain(Recorded, item => item.StartsWith("EnableCrashReporting"));
        }

        [Fact]
        public void Plist_Empty_StartsNothing()
        {
            // An empty dict, which carries no application ID, leaves the agent unstarted.
            WritePlist("");

            Assert.False(NewAgent().isAgentStarted);
        }

        // Conversion to native values

        [Fact]
        public void ConvertToNativeDictionary_KeepsStringIntBoolAndArraysAndTurnsOthersToText()
        {
            // Strings and ints stay native types and a bool becomes a number printed as 1. Arrays
            // become bracketed text with nested arrays inside, a double becomes an NSString of its
            // text, and a null value leaves its key out.
            NSMutableDictionary<NSString, NSObject> converted = IosUtil.ConvertToNativeDictionary(new Dictionary<string, object>
            {
                { "s", "text" }, { "i", 7 }, { "b", true }, { "a", new object[] { 1, new[] { "x", "y" } } }, { "d", 2.5 }, { "n", null },
            });

            Assert.IsType<NSString>(converted.ValueForKey(new NSString("s")));
            Assert.IsType<NSNumber>(converted.ValueForKey(new NSString("i")));
            Assert.Equal("1", converted.ValueForKey(new NSString("b")).ToString());
            Assert.Equal("[1, [x, y]]", converted.ValueForKey(new NSString("a")).ToString());
            Assert.IsType<NSString>(converted.ValueForKey(new NSString("d")));
            Assert.Equal("2.5", converted.ValueForKey(new NSString("d")).ToString());
            Assert.False(converted.ContainsKey(new NSString("n")));
        }

        // The crash file

        [Fact]
        public void CrashFile_CutsNameReasonAndStackTrace()
        {
            // Every limit is exceeded: the type name is longer than 250 characters (Substring
            // would otherwise throw), the reason is 1500 characters and the stack trace is 2000
            // frames.
            string frame = new string('f', 99) + Environment.NewLine;
            Exception crashed = new LongException<Tuple<Dictionary<string, string>, Dictionary<string, string>, Dictionary<string, string>>>(
                new string('r', 1500), string.Concat(Enumerable.Repeat(frame, 2000)));

            JsonElement crash = CrashFileAfter(handler =>
                handler.CurrentDomainUnhandledException(null, new UnhandledExceptionEventArgs(crashed, false)));

            Assert.Equal(crashed.GetType().ToString().Substring(0, 250), crash.GetProperty("crashName").GetString());
            Assert.Equal(new string('r', 1000), crash.GetProperty("reason").GetString());
            // With a one-character newline a frame is 100 characters long, so keptFrames is 128000
            // / 100 = 1280. Trailing newlines are trimmed on both sides before comparing.
            int keptFrames = 128000 / frame.Length;
            Assert.Equal(string.Concat(Enumerable.Repeat(frame, keptFrames)).TrimEnd('\r', '\n'),
                crash.GetProperty("stacktrace").GetString().TrimEnd('\r', '\n'));
        }

        /// <summary>
        /// Sets an arbitrary message and stack trace. Its generic argument makes the type name
        /// long.
        /// </summary>
        private class LongException<T> : Exception
        {
            private readonly string stackTrace;

            public LongException(string message, string stackTrace) : base(message)
            {
                this.stackTrace = stackTrace;
            }

            public override string StackTrace => stackTrace;
        }

        // Actions and privacy

        [Fact]
        public void Action_Closed_RecordsNothingAndTagsEmpty()
        {
            // An action entered before start and one already left are both closed. Every call on
            // them must record nothing and return an empty tag.
            IActionBinding notStarted = NewAgent().EnterAction("Before start");
            IActionBinding left = StartedAgent().EnterAction("Left");
            left.LeaveAction();
            // The count is taken after the left action's own entries, so only the calls below
            // could change it.
            int recorded = Recorded.Count;

            foreach (IActionBinding action in new[] { notStarted, left })
            {
                action.ReportEvent("e");
                action.ReportValue("v", 1);
                action.ReportError("x", 1);
                action.LeaveAction();
                action.Cancel();
                Assert.Equal("", action.GetRequestTag(Url));
            }

            Assert.False(notStarted.IsActionOpen());
            Assert.Equal(recorded, Recorded.Count);
        }

        [Fact]
        public void PrivacyOptions_CrashOptInSwitchesManagedHandler()
        {
            Agent agent = NewAgent();

            // This agent was never started, yet opting in to crash reporting turns the managed
            // handler on and opting out turns it off.
            agent.ApplyUserPrivacyOptions(new UserPrivacyOptions(DataCollectionLevel.UserBehavior, true));
            bool onAfterOptIn = IosExceptionHandler.isCrashHandlerEnabled;
            agent.ApplyUserPrivacyOptions(new UserPrivacyOptions(DataCollectionLevel.UserBehavior, false));

            Assert.True(onAfterOptIn);
            Assert.False(IosExceptionHandler.isCrashHandlerEnabled);
        }
    }
}
