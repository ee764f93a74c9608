// Stand-in for the native agent's iOS binding (the native agent exists only on iOS). It does the
// agent's work in memory; everything it receives is kept in Recorded and written as one line on
// standard output.
using System;
using System.Collections.Generic;
using CoreLocation;
using Foundation;
using Prisatix.MAUI.Enums.Prisatix;

namespace Prisatix.MAUI.Binding.iOS
{
    public static class Prisatix
    {
        /// <summary>What the native agent received, one item a line.</summary>
        public static readonly List<string> Recorded = new List<string>();

        private static NSDictionary configuration;
        private static bool stopping;
        private static int visit;
        internal static int actionCount;
        private static DTXUserPrivacyOptions privacyOptions;

        static Prisatix()
        {
            Reset();
        }

        public static string RequestTagHeader => "x-prisatix";

        internal static bool Capturing =>
            configuration != null && privacyOptions.DataCollectionLevel != DTX_DataCollectionLevel.DTX_DataCollectionLevelOff;

        /// <summary>
        /// Forgets everything, as a new launch of the app; like the native agent at launch, it then
        /// starts itself from a Prisatix.plist in the current folder that holds the application id
        /// and beacon URL, unless DTXAutoStart is false.
        /// </summary>
        public static void Reset()
        {
            Recorded.Clear();
            configuration = null;
            stopping = false;
            visit = 1;
            actionCount = 0;
            privacyOptions = new DTXUserPrivacyOptions(DTX_DataCollectionLevel.DTX_DataCollectionLevelUserBehavior, false);
            NSDictionary plist = NSMutableDictionary.FromFile("Prisatix.plist");
            if (plist != null && plist.ContainsKey(new NSString("DTXApplicationID")) &&
                plist.ContainsKey(new NSString("DTXBeaconURL")) &&
                (!plist.ContainsKey(new NSString("DTXAutoStart")) || IsOn(plist, "DTXAutoStart")))
            {
                Start(plist);
                Record($"started from Prisatix.plist {plist}");
            }
        }

        public static void StartupWithConfig(NSDictionary config)
        {
            Start(config);
            Record($"StartupWithConfig {config}");
        }

        private static void Start(NSDictionary config)
        {
            configuration = config;
            privacyOptions = IsOn(config, "DTXUserOptIn")
                ? new DTXUserPrivacyOptions(DTX_DataCollectionLevel.DTX_DataCollectionLevelOff, false)
                : new DTXUserPrivacyOptions(DTX_DataCollectionLevel.DTX_DataCollectionLevelUserBehavior, IsOn(config, "DTXCrashReportingEnabled"));
        }

        private static bool IsOn(NSDictionary config, string key) => config.ValueForKey(new NSString(key))?.ToString() == "1";

        /// <summary>Finishes a stop that Shutdown began, and then answers that the agent is temporarily unavailable.</summary>
        public static DTX_StatusCode FlushEvents()
        {
            Record("FlushEvents");
            if (!stopping)
            {
                return DTX_StatusCode.DTX_StatusOk;
            }

            stopping = false;
            configuration = null;
            Record("stopped");
            return DTX_StatusCode.DTX_StatusTemporarilyUnavailable;
        }

        public static void Shutdown()
        {
            stopping = true;
            Record("Shutdown");
        }

        public static void EndVisit()
        {
            visit++;
            Record($"EndVisit, visit {visit} begins");
        }

        public static string GetRequestTagValueForURL(NSUrl url) => Tag(url, 0);

        internal static string Tag(NSUrl url, int actionNumber) =>
            configuration == null || url == null
                ? ""
                : $"{configuration.ValueForKey(new NSString("DTXApplicationID"))}_{visit}_{actionNumber}";

        public static DTXUserPrivacyOptions UserPrivacyOptions() => privacyOptions.Copy();

        public static void ApplyUserPrivacyOptions(DTXUserPrivacyOptions options, Action<bool> completion)
        {
            privacyOptions = options.Copy();
            Record($"ApplyUserPrivacyOptions {options}");
            completion?.Invoke(true);
        }

        public static void IdentifyUser(string user) => Record($"IdentifyUser {user}");

        public static void SetGpsLocation(CLLocation location) => Record($"SetGpsLocation {location}");

        public static void EnableCrashReportingWithReport(bool report) => Record($"EnableCrashReportingWithReport {report}");

        public static void SendEventWithName(string name, NSDictionary attributes) => Record($"SendEvent {name} {attributes}");

        public static void SendBizEventWithType(string type, NSDictionary attributes) => Record($"SendBizEvent {type} {attributes}");

        internal static void Record(string item)
        {
            Recorded.Add(item);
            Console.WriteLine($"[native agent] {item}");
        }
    }

    public class DTXUserPrivacyOptions
    {
        internal DTXUserPrivacyOptions(DTX_DataCollectionLevel dataCollectionLevel, bool crashReportingOptedIn)
        {
            DataCollectionLevel = dataCollectionLevel;
            CrashReportingOptedIn = crashReportingOptedIn;
        }

        public DTX_DataCollectionLevel DataCollectionLevel { get; private set; }

        public bool CrashReportingOptedIn { get; private set; }

        public void SetDataCollectionLevel(DTX_DataCollectionLevel level) => DataCollectionLevel = level;

        public void SetCrashReportingOptedIn(bool optedIn) => CrashReportingOptedIn = optedIn;

        internal DTXUserPrivacyOptions Copy() => new DTXUserPrivacyOptions(DataCollectionLevel, CrashReportingOptedIn);

        public override string ToString() => $"{DataCollectionLevel}, crash reporting opted in {CrashReportingOptedIn}";
    }

    public class DTXAction
    {
        private readonly string name;
        private readonly int number;

        private DTXAction(string name, DTXAction parent)
        {
            this.name = name;
            number = ++Prisatix.actionCount;
            Prisatix.Record($"EnterAction {name} #{number}" + (parent == null ? "" : $" in {parent.name} #{parent.number}"));
        }

        /// <summary>Null while the agent is not started or collects no data.</summary>
        public static DTXAction EnterActionWithName(string name, DTXAction parent = null) =>
            Prisatix.Capturing ? new DTXAction(name, parent) : null;

        public static void ReportExternalCrashForPlatformType(DTXActionPlatformType platformType, string crashName, string reason, string stacktrace) =>
            Prisatix.Record($"ReportCrash {platformType} {crashName}: {reason} at {stacktrace}");

        public static void ReportExternalErrorForPlatformType(DTXActionPlatformType platformType, string errorName, string errorValue, string reason, string stacktrace) =>
            Prisatix.Record($"ReportError {platformType} {errorName}={errorValue}: {reason} at {stacktrace}");

        public string GetTagForURL(NSUrl url) => Prisatix.Tag(url, number);

        public void ReportEventWithName(string eventName) => Prisatix.Record($"{name}: ReportEvent {eventName}");

        public void ReportValueWithName(string valueName, long value) => Prisatix.Record($"{name}: ReportValue {valueName}={value} (long)");

        public void ReportValueWithName(string valueName, double value) => Prisatix.Record($"{name}: ReportValue {valueName}={value} (double)");

        public void ReportValueWithName(string valueName, string value) => Prisatix.Record($"{name}: ReportValue {valueName}={value} (string)");

        public void ReportErrorWithName(string errorName, int errorCode) => Prisatix.Record($"{name}: ReportError {errorName}={errorCode}");

        public void LeaveAction() => Prisatix.Record($"LeaveAction {name}");

        public void CancelAction() => Prisatix.Record($"CancelAction {name}");
    }

    public class DTXWebRequestTiming
    {
        private readonly string requestTag;
        private readonly NSUrl url;

        private DTXWebRequestTiming(string requestTag, NSUrl url)
        {
            this.requestTag = requestTag;
            this.url = url;
        }

        /// <summary>Null without a request tag or a URL.</summary>
        public static DTXWebRequestTiming GetDTXWebRequestTiming(string requestTag, NSUrl url) =>
            string.IsNullOrEmpty(requestTag) || url == null ? null : new DTXWebRequestTiming(requestTag, url);

        public void StartWebRequestTiming() => Prisatix.Record($"WebRequestTiming start {url} tag {requestTag}");

        public void StopWebRequestTiming(string statusCode) => Prisatix.Record($"WebRequestTiming stop {url} status {statusCode}");

        public void StopWebRequestTiming(string statusCode, long requestSize, long responseSize) =>
            Prisatix.Record($"WebRequestTiming stop {url} status {statusCode}, sent {requestSize}, received {responseSize}");
    }
}
