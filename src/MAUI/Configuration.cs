namespace Prisatix.MAUI
{
    /// <summary>
    /// The settings for Start(Configuration).
    /// </summary>
    public class Configuration
    {
        public Configuration(string applicationId, string beaconUrl)
        {
            ApplicationId = applicationId;
            BeaconUrl = beaconUrl;
        }

        public string ApplicationId { get; }

        public string BeaconUrl { get; }

        /// <summary>
        /// Whether the native agent logs everything (ALL) or nothing (OFF).
        /// </summary>
        public bool DebugLogging { get; set; }

        public bool CrashReporting { get; set; } = true;

        /// <summary>
        /// False lets the agent accept any server certificate.
        /// </summary>
        public bool CertificateValidation { get; set; } = true;

        /// <summary>
        /// True makes the agent collect nothing until the user opts in.
        /// </summary>
        public bool UserOptIn { get; set; }
    }
}
