/*
 * Data contract for one managed crash, which IosExceptionHandler serializes to JSON using the
 * DataMember names below as keys.
 */
using System.Runtime.Serialization;

namespace Prisatix.MAUI.iOS
{
    /// <summary>
    /// Holds the crashs information.
    /// </summary>
    [DataContract]
    internal class Crash
    {
        /// <summary>
        /// The JSON keys come from these Name values.
        /// </summary>
        [DataMember(Name = "crashName")]
        public string CrashName { get; set; }
        [DataMember(Name = "reason")]
        public string Reason { get; set; }
        [DataMember(Name = "stacktrace")]
        public string Stacktrace { get; set; }
        [DataMember(Name = "technologyType")]
        public string TechnologyType { get; set; }

        public Crash(string CrashName, string Reason, string Stacktrace)
        {
            this.CrashName = CrashName;
            this.Reason = Reason;
            this.Stacktrace = Stacktrace;
            // Every crash gets the same fixed technology type, and the constructor takes only the
            // other three fields.
            this.TechnologyType = "x";
        }
    }
}
