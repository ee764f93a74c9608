/*
 * Holds the string keys shared by the configuration dictionary given to Agent.Start, the lookups
 * in Prisatix.plist and the dictionary built for native startup; Agent, AgentBinding and IosUtil
 * read or write them.
 */
namespace Prisatix.Base.Util
{
    /// <summary>
    /// Keys used in the configuration dictionary passed to Start, in Prisatix.plist and in the
    /// dictionary given to the native agent.
    /// </summary>
    internal class PropertyConstants
    {
        internal const string LOG_LEVEL = "DTXLogLevel";
        internal const string APP_ID_CONFIG = "DTXApplicationId";
        /// <summary>
        /// Differs from APP_ID_CONFIG only in the case of "ID". Start checks and Startup writes
        /// this spelling, so a dictionary keyed "DTXApplicationId" fails Start's required-key
        /// check.
        /// </summary>
        internal const string APP_ID_PROP = "DTXApplicationID";
        internal const string BEACON_URL_CONFIG = "DTXBeaconUrl";
        /// <summary>
        /// Start and Startup also use this "URL" spelling, not the BEACON_URL_CONFIG one.
        /// </summary>
        internal const string BEACON_URL_PROP = "DTXBeaconURL";
        internal const string CRASH_REPORTING = "DTXCrashReportingEnabled";
        internal const string INSTANT_CRASH_REPORTING = "DTXInstantCrashReportingEnabled";
        internal const string ALLOW_ANY_CERT = "DTXAllowAnyCert";
        internal const string USER_OPT_IN = "DTXUserOptIn";
        internal const string AUTO_START = "DTXAutoStart";
        internal const string ACTION_TIMEOUT_MILLI = "DTXAutoActionTimeoutMilliseconds";
        internal const string ACTION_MAX_DURATION_MILLI = "DTXAutoActionMaxDurationMilliseconds";
        internal const string INSTRUMENT_AUTO_UA = "DTXInstrumentAutoUserAction";
        internal const string FLAVOR = "DTXFlavor";
        /// <summary>
        /// Decides whether the managed crash listener is registered, both in Start and in
        /// TakeOverNativeConfiguration.
        /// </summary>
        internal const string XAMARIN_HANDLER = "DTXCrashHandlerXamarin";
        internal const string WEB_REQUEST_TIMING = "DTXInstrumentWebRequestTiming";
    }
}
