/*
 * Adapts managed agent calls to the native iOS library. Most methods convert managed values to
 * Foundation types such as NSUrl, CLLocation or native dictionaries, then call one static native
 * method. Startup, TakeOverNativeConfiguration and ApplyUserPrivacyOptions also keep the managed
 * crash listener in step with crash-reporting settings. They check the static
 * IosExceptionHandler.isCrashHandlerEnabled flag, so a listener is registered only when none is
 * active and disabled only when one is. The plist-reading methods load Prisatix.plist afresh on
 * each call.
 */
using System;
using System.Collections.Generic;
using CoreLocation;
using Prisatix.Base.Util;
using Prisatix.MAUI.Binding.iOS;
using Prisatix.MAUI.Native;
using Prisatix.MAUI.iOS.Util;
using Foundation;

namespace Prisatix.MAUI.iOS
{
    /// <inheritdoc cref="IAgentBinding"/>
    internal class AgentBinding : IAgentBinding
    {
        private readonly ILogger logger;
        /// <summary>
        /// Used for registering and disabling here. A disable through it removes the delegates of
        /// whichever handler registered last, because the handler keeps that instance statically.
        /// </summary>
        private readonly IosExceptionHandler iosExceptionHandler;

        internal AgentBinding(ILogger logger)
        {
            this.logger = logger;
            iosExceptionHandler = new IosExceptionHandler(logger);
        }

        /// <inheritdoc/>
        public void EndVisit()
        {
            Binding.iOS.Prisatix.EndVisit();
        }

        /// <inheritdoc/>
        public void FlushEvents()
        {
            Binding.iOS.Prisatix.FlushEvents();
        }

        /// <inheritdoc/>
        public string GetRequestTag(string url)
        {
            return Binding.iOS.Prisatix.GetRequestTagValueForURL(NSUrl.FromString(url));
        }

        /// <inheritdoc/>
        public string GetRequestTagHeader()
        {
            return Binding.iOS.Prisatix.RequestTagHeader;
        }

        /// <inheritdoc/>
        public UserPrivacyOptions GetUserPrivacyOptions()
        {
            DTXUserPrivacyOptions opt = Binding.iOS.Prisatix.UserPrivacyOptions();
            if (opt.DataCollectionLevel == Enums.Prisatix.DTX_DataCollectionLevel.DTX_DataCollectionLevelUserBehavior)
            {
                return new UserPrivacyOptions(DataCollectionLevel.UserBehavior, opt.CrashReportingOptedIn);
            }
            else if (opt.DataCollectionLevel == Enums.Prisatix.DTX_DataCollectionLevel.DTX_DataCollectionLevelPerformance)
            {
                return new UserPrivacyOptions(DataCollectionLevel.Performance, opt.CrashReportingOptedIn);
            }

            // Any native level other than the two checked above, including unknown values, maps to
            // Off.
            return new UserPrivacyOptions(DataCollectionLevel.Off, opt.CrashReportingOptedIn);
        }

        public void ApplyUserPrivacyOptions(UserPrivacyOptions options)
        {
            // Starts from the current native options, so only the two fields set below change
            // before they are applied.
            DTXUserPrivacyOptions opt = Binding.iOS.Prisatix.UserPrivacyOptions();
            opt.SetDataCollectionLevel(options.DataCollectionLevel);
            opt.SetCrashReportingOptedIn(options.CrashReportingOptedIn);
            if (options.CrashReportingOptedIn && !IosExceptionHandler.isCrashHandlerEnabled)
            {
                // should happen first so crashes on this call are catched
                iosExceptionHandler.RegisterCrashListener();
            }
            else if (!options.CrashReportingOptedIn && IosExceptionHandler.isCrashHandlerEnabled)
            {
                iosExceptionHandler.DisableCrashListener();
            }

            Binding.iOS.Prisatix.ApplyUserPrivacyOptions(opt, null);
        }

        /// <inheritdoc/>
        public IWebRequestTiming GetWebRequestTiming(string requestTag, string url)
        {
            return new Native.WebRequestTiming(logger, new WebRequestTimingBinding(
                DTXWebRequestTiming.GetDTXWebRequestTiming(requestTag, NSUrl.FromString(url))));
        }

        public void IdentifyUser(string user)
        {
            Binding.iOS.Prisatix.IdentifyUser(user);
        }

        /// <inheritdoc/>
        public void SetGPSLocation(double latitude, double longitude)
        {
            Binding.iOS.Prisatix.SetGpsLocation(new CLLocation(latitude, longitude));
        }

        /// <inheritdoc/>
        public void Shutdown()
        {
            Binding.iOS.Prisatix.Shutdown();
        }

        /// <inheritdoc/>
        public void ReportCrash(string crashName, string reason, string stacktrace, bool custom)
        {
            // is only initing the native platformType when it is used - fallback to custom platform always
            if (custom)
            {
                // The custom flag alone chooses between the custom and native platform types.
                DTXAction.ReportExternalCrashForPlatformType(Enums.Prisatix.DTXActionPlatformType.DTXActionPlatformTypeCustom, crashName, reason, stacktrace);
            }
            else
            {
                DTXAction.ReportExternalCrashForPlatformType(Enums.Prisatix.DTXActionPlatformType.DTXActionPlatformTypeNative, crashName, reason, stacktrace);
            }

            // flush the crash
            Binding.iOS.Prisatix.EndVisit();
        }

        public void ReportError(string errorName, string errorValue, string reason, string stacktrace)
        {
            // Errors are always reported with the custom platform type.
            DTXAction.ReportExternalErrorForPlatformType(Enums.Prisatix.DTXActionPlatformType.DTXActionPlatformTypeCustom, errorName, errorValue, reason, stacktrace);
        }

        /// <inheritdoc/>
        public void SendEvent(string name, Dictionary<string, object> attributes)
        {
            Binding.iOS.Prisatix.SendEventWithName(name, IosUtil.ConvertToNativeDictionary(attributes));
        }

        /// <inheritdoc/>
        public void SendBizEvent(string type, Dictionary<string, object> attributes)
        {
            Binding.iOS.Prisatix.SendBizEventWithType(type, IosUtil.ConvertToNativeDictionary(attributes));
        }

        /// <inheritdoc/>
        public IActionBinding EnterAction(string actionName)
        {
            // Creates a top-level action with no parent, unlike ActionBinding.EnterAction.
            return new ActionBinding(DTXAction.EnterActionWithName(actionName));
        }

        /// <inheritdoc/>
        public bool IsNativeConfigurationAvailable()
        {
            NSDictionary plist = NSMutableDictionary.FromFile("Prisatix.plist");
            // A plist that exists but has no entries counts as no native configuration.
            return plist != null && plist.Count > 0;
        }

        /// <inheritdoc/>
        public bool IsAutoStartConfigured()
        {
            // True when the plist lacks DTXAutoStart or its value's string form is exactly "1". A
            // missing plist gives false, and a value such as "true" does not count.
            NSDictionary plist = NSMutableDictionary.FromFile("Prisatix.plist");
            if (plist != null)
            {
                // if NOT DTXAutoStart exists or IS DTXAutoStart Set to 1
                if ((plist.ContainsKey(new NSString(PropertyConstants.AUTO_START)) &&
                        plist.ValueForKey(new NSString(PropertyConstants.AUTO_START)).ToString() == "1") ||
                    (!plist.ContainsKey(new NSString(PropertyConstants.AUTO_START))))
                {
                    // TRUE if not existing or set
                    return true;
                }
            }

            // FALSE if not
            return false;
        }

        public void TakeOverNativeConfiguration()
        {
            NSDictionary plist = NSMutableDictionary.FromFile("Prisatix.plist");
            if (plist != null)
            {
                // For placing Log Message from the MAUI PCL Layer
                NSString nsLogLevel = (NSString)plist.ValueForKey((NSString)PropertyConstants.LOG_LEVEL);
                if (nsLogLevel != null)
                {
                    string logLevel = nsLogLevel.ToString();
                    // Only ALL, FINEST and FINER raise the managed level here, while Start's
                    // configuration path also accepts FINE.
                    if (logLevel.Equals("ALL") || logLevel.Equals("FINEST") || logLevel.Equals("FINER"))
                    {
                        logger.SetLogLevel(LogLevel.ALL);
                    }
                }
            }

            // The listener is kept only when the plist holds DTXCrashHandlerXamarin as "1". A
            // missing key disables it, which is the opposite of Agent.Start, where a missing key
            // enables it.
            if (IosUtil.IsProperty(PropertyConstants.XAMARIN_HANDLER) &&
                IosUtil.IsPropertyEnabled(PropertyConstants.XAMARIN_HANDLER) == "1")
            {
                if (!IosExceptionHandler.isCrashHandlerEnabled)
                {
                    new IosExceptionHandler(logger).RegisterCrashListener();
                    // Native crash reporting is switched on only when the listener is newly
                    // registered here, not when one was already active.
                    Binding.iOS.Prisatix.EnableCrashReportingWithReport(true);
                }
            }
            else if (IosExceptionHandler.isCrashHandlerEnabled)
            {
                // Removes the delegates of whichever handler registered them.
                iosExceptionHandler.DisableCrashListener();
            }
        }

        /// <inheritdoc/>
        public void Startup(Configuration configuration)
        {
            // Builds the native start dictionary from the typed configuration, using the same keys
            // Agent.Start checks.
            NSMutableDictionary<NSString, NSObject> dict = new NSMutableDictionary<NSString, NSObject>();
            // Required config
            dict.Add(new NSString(PropertyConstants.APP_ID_PROP),
                new NSString(configuration.ApplicationId));
            dict.Add(new NSString(PropertyConstants.BEACON_URL_PROP),
                new NSString(configuration.BeaconUrl));

            dict.Add(new NSString(PropertyConstants.LOG_LEVEL),
                new NSString(configuration.DebugLogging ? "ALL" : "OFF"));
            dict.Add(new NSString(PropertyConstants.CRASH_REPORTING),
                new NSNumber(configuration.CrashReporting));
            // Inverted: CertificateValidation true becomes DTXAllowAnyCert false.
            dict.Add(new NSString(PropertyConstants.ALLOW_ANY_CERT),
                new NSNumber(!configuration.CertificateValidation));
            dict.Add(new NSString(PropertyConstants.USER_OPT_IN),
                new NSNumber(configuration.UserOptIn));

            // The listener follows CrashReporting: it is registered when true and not yet active,
            // and removed when false and active.
            if (configuration.CrashReporting)
            {
                if (!IosExceptionHandler.isCrashHandlerEnabled)
                {
                    iosExceptionHandler.RegisterCrashListener();
                }
            }
            else if (IosExceptionHandler.isCrashHandlerEnabled)
            {
                iosExceptionHandler.DisableCrashListener();
            }

            // Native startup runs only after the listener state has been settled above.
            Binding.iOS.Prisatix.StartupWithConfig(dict);
        }
    }
}
