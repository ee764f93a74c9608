/*
 * Keeps one started flag for Start and Shutdown, and forwards every other operation unchanged to
 * the IAgentBinding given to the constructor. When the binding reports both a native configuration
 * and auto-start, the constructor lets it take over that configuration and counts the agent as
 * started, so a later Start only logs a warning. Shutdown clears the flag right after asking the
 * binding to stop.
 */
using System.Collections.Generic;

namespace Prisatix.MAUI.Native
{
    /// <summary>
    /// The agent's operations on every platform, each handed straight to the platform's
    /// IAgentBinding. A Prisatix.plist that lets the native agent start by itself counts as a
    /// start.
    /// </summary>
    public abstract class AgentBase
    {
        private readonly IAgentBinding agentBinding;
        internal readonly ILogger logger;
        /// <summary>
        /// Set by auto-start or by Start, and cleared by Shutdown.
        /// </summary>
        internal bool isAgentStarted;

        internal AgentBase(IAgentBinding agentBinding, ILogger logger)
        {
            this.agentBinding = agentBinding;
            this.logger = logger;
            // Both checks must hold: a native configuration with auto-start turned off leaves the
            // flag false, so Start(Configuration) still configures the agent.
            if (agentBinding.IsNativeConfigurationAvailable() && agentBinding.IsAutoStartConfigured())
            {
                agentBinding.TakeOverNativeConfiguration();
                isAgentStarted = true;
            }
        }

        /// <inheritdoc cref="IPrisatix.Start(Configuration)"/>
        public void Start(Configuration configuration)
        {
            if (!isAgentStarted)
            {
                agentBinding.Startup(configuration);
                isAgentStarted = true;
            }
            else
            {
                // The running configuration stays as it is. The warning only appears at
                // LogLevel.ALL, because Debug drops it otherwise.
                logger.Debug($"{this} Start: Prisatix already started! Can't start twice!", LogMessageLevel.WARNING);
            }
        }

        /// <summary>
        /// These members check no started flag, so whatever a call made before Start does is up to
        /// the binding.
        /// </summary>
        public IActionBinding EnterAction(string actionName) => agentBinding.EnterAction(actionName);

        public string GetRequestTag(string url) => agentBinding.GetRequestTag(url);

        public string GetRequestTagHeader() => agentBinding.GetRequestTagHeader();

        public IWebRequestTiming GetWebRequestTiming(string requestTag, string url) => agentBinding.GetWebRequestTiming(requestTag, url);

        public void IdentifyUser(string user) => agentBinding.IdentifyUser(user);

        public void SetGPSLocation(double latitude, double longitude) => agentBinding.SetGPSLocation(latitude, longitude);

        public UserPrivacyOptions GetUserPrivacyOptions() => agentBinding.GetUserPrivacyOptions();

        public void ApplyUserPrivacyOptions(UserPrivacyOptions options) => agentBinding.ApplyUserPrivacyOptions(options);

        public void SendEvent(string name, Dictionary<string, object> attributes) => agentBinding.SendEvent(name, attributes);

        public void SendBizEvent(string type, Dictionary<string, object> attributes) => agentBinding.SendBizEvent(type, attributes);

        public void ReportCrash(string crashName, string reason, string stacktrace, bool custom) => agentBinding.ReportCrash(crashName, reason, stacktrace, custom);

        public void ReportError(string errorName, string errorValue, string reason, string stacktrace) => agentBinding.ReportError(errorName, errorValue, reason, stacktrace);

        public void EndVisit() => agentBinding.EndVisit();

        public void FlushEvents() => agentBinding.FlushEvents();

        /// <inheritdoc cref="IPrisatix.Shutdown"/>
        public void Shutdown()
        {
            agentBinding.Shutdown();
            // A later Start checks again whether the native stop is still running.
            isAgentStarted = false;
        }
    }
}
