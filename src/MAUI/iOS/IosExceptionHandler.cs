using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Runtime.Serialization.Json;
using System.Xml;
using Prisatix.MAUI.Native;

namespace Prisatix.MAUI.iOS
{
    internal class IosExceptionHandler
    {
        private const string FileName = "PrisatixXamarinCrash.txt";

        // DTXExternalCrashes needs to be placed in Resources/Application Support
        private static readonly string dtxExternalCrashesDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Resources), "Application Support", "DTXExternalCrashes");
        private static readonly string CrashFilePath = Path.Combine(dtxExternalCrashesDir, FileName);

        /// <summary>
        /// Static and shared by all handler instances; set by a register, cleared by a disable.
        /// </summary>
        internal static bool isCrashHandlerEnabled = false;

        // The instance whose delegates the last register subscribed, so that a disable through
        // any instance removes them.
        private static IosExceptionHandler registeredHandler;

        private readonly ILogger logger;

        public IosExceptionHandler(ILogger logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Registers the handlers for unhandled and unobserved task exceptions
        /// and makes sure the crash directory exists.
        /// </summary>
        public void RegisterCrashListener()
        {
            logger.Debug("IosExceptionHandler RegisterCrashListener()");
            // Each call adds the delegates again; callers check isCrashHandlerEnabled first to
            // avoid duplicates.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskSchedulerUnobservedTaskException;
            // The directory must exist before StoreCrash writes there; a failure to create it is
            // only logged.
            CreateCrashDirIfDoesNotExist();
            registeredHandler = this;
            isCrashHandlerEnabled = true;
        }

        /// <summary>
        /// Disables the crash Listener if a crashhandler should not be there.
        /// </summary>
        internal void DisableCrashListener()
        {
            logger.Debug("IosExceptionHandler DisableCrashListener()");
            AppDomain.CurrentDomain.UnhandledException -= registeredHandler.CurrentDomainUnhandledException;
            TaskScheduler.UnobservedTaskException -= registeredHandler.TaskSchedulerUnobservedTaskException;
            isCrashHandlerEnabled = false;
        }

        private void StoreCrash(string content)
        {
            try
            {
                logger.Debug("IosExcpetionHandler StoreCrash(" + content + ")");
                // Each crash overwrites the single file, so only the last crash is kept until the
                // native agent reads it.
                File.WriteAllText(CrashFilePath, content);
            }
            catch (IOException e)
            {
                logger.Debug($"IosExcpetionHandler StoreCrash: {e}", LogMessageLevel.WARNING);
            }
        }

        internal void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // The cast assumes the thrown object is an Exception; anything else throws here.
            StoreCrash(GenerateCrashString((Exception)e.ExceptionObject));
        }

        internal void TaskSchedulerUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {

            StoreCrash(GenerateCrashString(e.Exception));
        }

        // Makes sure that the Crash Directory already exists - or creates it before writing to it
        private void CreateCrashDirIfDoesNotExist()
        {
            try
            {
                if (!Directory.Exists(dtxExternalCrashesDir))
                {
                    Directory.CreateDirectory(dtxExternalCrashesDir);
                    logger.Debug("IosExcpetionHandler CreateCrashDirIfDoesNotExist: Prisatix crash directory does not exist! Creating directory.");
                }
            }
            catch (IOException e)
            {
                logger.Debug($"IosExcpetionHandler CreateCrashDirIfDoesNotExist: {e}");
            }
        }


        /// <summary>
        /// Get the complete crash object as a string representation in JSON format
        /// </summary>
        /// <returns></returns>
        private static string GenerateCrashString(Exception e)
        {
            // The full type name, e.g. System.NullReferenceException, cut to 250 chars below.
            string cName = e.GetType().ToString(); // holds the exception type e.g. NullReferenceException
            if (string.IsNullOrWhiteSpace(cName))
            {
                throw new ArgumentException("Crash will not be reported because something is missing!");
            }

            cName = AdjustStringLength(cName, 250);

            string cReason = e.Message;
            // Null or whitespace messages pass through unchanged; others are cut to 1000 chars.
            if (!string.IsNullOrWhiteSpace(e.Message))
            {
                cReason = AdjustStringLength(e.Message, 1000);
            }

            // Empty string, never null, when there is no stack trace.
            string cStacktrace = "";
            if (!string.IsNullOrWhiteSpace(e.StackTrace))
            {
                cStacktrace = AdjustStackTraceLength(e.StackTrace);
            }

            return CrashObjToJsonString(new Crash(cName, cReason, cStacktrace));
        }

        /// <summary>
        /// Serialize a Crash object to the UTF-8 JSON representation
        /// </summary>
        /// <param name="crashObj"></param>
        /// <returns></returns>
        private static string CrashObjToJsonString(Crash crashObj)
        {
            using (var stream = new MemoryStream())
            {
                var serializer = new DataContractJsonSerializer(typeof(Crash));
                // UTF-8 JSON, owning the stream, indented with tabs.
                using (XmlDictionaryWriter writer = JsonReaderWriterFactory.CreateJsonWriter(stream, Encoding.UTF8, true, true, "\t"))
                {
                    serializer.WriteObject(writer, crashObj);
                    // Flush before ToArray, or buffered output would be missing from the bytes.
                    writer.Flush();

                    byte[] json = stream.ToArray();
                    return Encoding.UTF8.GetString(json, 0, json.Length);
                }
            }
        }

        /// <summary>
        /// Adjust the message length to chosen size limit
        /// </summary>
        /// <param name="value"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        private static string AdjustStringLength(string value, int length)
        {
            if (value.Length > length)
            {
                // Plain char cut; a surrogate pair at the boundary can be split.
                return value.Substring(0, length);
            }

            return value;
        }

        /// <summary>
        /// Adjust the stacktrace length to chosen size limit
        /// </summary>
        /// <param name="stacktrace"></param>
        /// <returns></returns>
        private static string AdjustStackTraceLength(string stacktrace)
        {
            if (stacktrace.Length > 128000)
            {
                // Cuts at the last newline within the first 128000 chars, so no frame is split;
                // e.g. a 200000-char trace with its last newline at 127950 keeps 127950 chars.
                // With no newline there, LastIndexOf gives -1 and Substring throws.
                return stacktrace.Substring(0, stacktrace.LastIndexOf(Environment.NewLine, 128000));
            }

            return stacktrace;
        }
    }
}
