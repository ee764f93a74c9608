using System.Collections.Generic;

namespace Prisatix.MAUI.Native
{
    /// <summary>
    /// The platform's native agent; AgentBase hands each operation of IPrisatix to it.
    /// </summary>
    internal interface IAgentBinding
    {
        /// <summary>
        /// Starts the native agent with the configuration.
        /// </summary>
        void Startup(Configuration configuration);

        /// <summary>
        /// Whether the app holds a Prisatix.plist with settings.
        /// </summary>
        bool IsNativeConfigurationAvailable();

        /// <summary>
        /// Whether the Prisatix.plist lets the native agent start by itself.
        /// </summary>
        bool IsAutoStartConfigured();

        /// <summary>
        /// Takes the log level and the managed crash handler setting from the Prisatix.plist.
        /// </summary>
        void TakeOverNativeConfiguration();

        IActionBinding EnterAction(string actionName);

        string GetRequestTag(string url);

        string GetRequestTagHeader();

        IWebRequestTiming GetWebRequestTiming(string requestTag, string url);

        void IdentifyUser(string user);

        void SetGPSLocation(double latitude, double longitude);

        UserPrivacyOptions GetUserPrivacyOptions();

        void ApplyUserPrivacyOptions(UserPrivacyOptions options);

        void SendEvent(string name, Dictionary<string, object> attributes);

        void SendBizEvent(string type, Dictionary<string, object> attributes);

        void ReportCrash(string crashName, string reason, string stacktrace, bool custom);

        void ReportError(string errorName, string errorValue, string reason, string stacktrace);

        void EndVisit();

        void FlushEvents();

        void Shutdown();
    }
}
