using System;
using System.Collections.Generic;
using Prisatix.MAUI.iOS;
using Foundation;
using CarthageBinding = Prisatix.MAUI.Binding.iOS.Prisatix;
using Prisatix.MAUI.Native;
using Prisatix.Base.Util;
using Prisatix.MAUI.iOS.Util;

namespace Prisatix.MAUI
{
    public sealed class Agent : AgentBase, IPrisatix
    {
        /// <summary>
        /// The first access to Instance builds the agent with one IOSLogger shared by the binding
        /// and the base class.
        /// </summary>
        private static readonly Lazy<Agent> lazy = new Lazy<Agent>(()  =>
        {
            ILogger logger = new IOSLogger();
            return new Agent(new AgentBinding(logger), logger);
        });

        public static Agent Instance => lazy.Value;

        #region Constructors

        /// <summary>
        /// Unlike the lazy instance, this gives the binding and the base class two separate
        /// loggers.
        /// </summary>
        internal Agent() : base(new AgentBinding(new IOSLogger()), new IOSLogger())
        {
        }

        internal Agent(IAgentBinding agentBinding, ILogger logger) : base(agentBinding, logger)
        {
        }

        #endregion

        /// <inheritdoc/>
        public void Start(Dictionary<string, object> configuration)
        {
            // Flush runs before the started check, so it is called even on a repeated Start; its
            // status tells whether a native stop is still running.
            Enums.Prisatix.DTX_StatusCode flushEventsCode = CarthageBinding.FlushEvents();

            // is Agent was not already started... 
            if (!isAgentStarted)
            {
                //maybe there is a native dtx_stop going on ...
                if (flushEventsCode != Enums.Prisatix.DTX_StatusCode.DTX_StatusTemporarilyUnavailable)
                {
                    // a start is only possible when dtx_start has not been called already
                    if (configuration.ContainsKey(PropertyConstants.APP_ID_PROP) &&
                        configuration.ContainsKey(PropertyConstants.BEACON_URL_PROP) &&
                        !string.IsNullOrWhiteSpace((string)configuration[PropertyConstants.APP_ID_PROP]) &&
                        !string.IsNullOrWhiteSpace((string)configuration[PropertyConstants.BEACON_URL_PROP]))
                    {
                        // loglevel can be changed with the Start method through configurations or in the Prisatix.plist via "DTXLogLevel"
                        try
                        {
                            if (configuration.ContainsKey(PropertyConstants.LOG_LEVEL))
                            {
                                // A plain cast, so a non-string value throws InvalidCastException,
                                // caught below. Every listed level maps to ALL; OFF, SEVERE,
                                // WARNING, INFO, CONFIG and unknown strings leave the level unchanged.
                                if ((string)configuration[PropertyConstants.LOG_LEVEL] == "FINE" ||
                                    (string)configuration[PropertyConstants.LOG_LEVEL] == "FINER" ||
                                    (string)configuration[PropertyConstants.LOG_LEVEL] == "FINEST" ||
                                    (string)configuration[PropertyConstants.LOG_LEVEL] == "ALL")
                                {
                                    // the start() config loglevel has priority over the loglevel in the Prisatix.plist
                                    logger.SetLogLevel(LogLevel.ALL);
                                }
                            }
                        }
                        catch (InvalidCastException e)
                        {
                            // Only the cast failure is caught; Start goes on with the current log
                            // level.
                            logger.Release(
                                $"{this} Start: Prisatix iOS Agent logging set to WARNING!\n" +
                                    $"DTXLogLevel requires a string value of " +
                                    $"OFF, INFO, CONFIG, WARNING, SEVERE, FINE, FINER, FINEST, OR ALL. " +
                                    $"Please adjust the value to one of the mentioned options.\n" +
                                    $"Exception: {e}", LogMessageLevel.WARNING);
                        }

                        // XamarinExceptionHandler to get crashes for Xamarin Projects,
                        // if additional crashhandling is enabled and Crashreporting is enabled
                        // the XamarinExceptionHandler is enabled by default but can be disabled via Config
                        // Setting the Xamarin Exception Handler as default
                        if ((configuration.ContainsKey(PropertyConstants.XAMARIN_HANDLER) && (bool)configuration[PropertyConstants.XAMARIN_HANDLER]) || !configuration.ContainsKey(PropertyConstants.XAMARIN_HANDLER))
                        {
                            // With the handler on, native crash reporting is forced on even if the
                            // caller set it false. A non-bool value for the handler key throws
                            // InvalidCastException out of Start.
                            configuration[PropertyConstants.CRASH_REPORTING] = true;

                            // The static flag keeps a second Start or another binding from adding
                            // the event handlers twice.
                            if (!IosExceptionHandler.isCrashHandlerEnabled)
                            {
                                new IosExceptionHandler(logger).RegisterCrashListener();
                            }
                        }
                        else
                        {
                            // disable Xamarin Handler if there is a property defined in the configuration
                            // data: Crashhandling will be disabled until changed back to true or configuration is removed to take default
                            if (IosExceptionHandler.isCrashHandlerEnabled)
                            {
                                // Removes the delegates of whichever handler registered them.
                                new IosExceptionHandler(logger).DisableCrashListener();
                            }
                        }

                        // Always overrides any caller value for instant crash reporting.
                        configuration[PropertyConstants.INSTANT_CRASH_REPORTING] = false;

                        // start binding library
                        // StartupWithConfig transforms all contents into BA Values
                        CarthageBinding.StartupWithConfig(IosUtil.ConvertToNativeDictionary(configuration));
                        logger.Release($"{this} Start: Prisatix MAUI Package started!", LogMessageLevel.INFO);
                        logger.Debug($"{this} Start({configuration})");
                        // Set only after the native start call, so a throw inside it leaves the
                        // agent unstarted.
                        isAgentStarted = true;
                    }
                    else
                    {
                        // Also thrown when either value is present but empty or whitespace. A
                        // non-string value throws InvalidCastException instead.
                        throw new NotSupportedException(
                            $"{this} Start: Prisatix OneAgent can't start because of missing " +
                            $"DTXBeaconURL/DTXApplicationID!");
                    }
                }
                else // Agent is not ready to be started yet
                {
                    // No Exception will be thrown to prevent crashes on a Wake Up the application

                    // during stop the log messages on logLevel ALL/FINER/FINE will not get lost nor produce an error
                    NSDictionary plistForLogLevel = NSMutableDictionary.FromFile("Prisatix.plist");
                    // FromFile returns null when the plist is absent, so this branch then does
                    // nothing.
                    if (plistForLogLevel != null)
                    {
                        NSString nsLogLevel = (NSString)plistForLogLevel.ValueForKey((NSString)PropertyConstants.LOG_LEVEL);
                        if (nsLogLevel != null)
                        {
                            string logLevel = nsLogLevel.ToString();
                            // Here only ALL, FINEST and FINER raise the level, a shorter list than
                            // in the configuration branch.
                            if (logLevel.Equals("ALL") || logLevel.Equals("FINEST") || logLevel.Equals("FINER"))
                            {
                                logger.SetLogLevel(LogLevel.ALL);
                            }
                        }
                    }
                }
            }
            else
            {
                // A second Start only logs; the configuration is ignored.
                logger.Debug($"{this} Start: Prisatix already started! Can't start twice!", LogMessageLevel.WARNING);
            }
        }
    }
}
