/*
 * An immutable pair of the user's privacy choices, set once in the constructor; to change them,
 * build new options and pass them to ApplyUserPrivacyOptions.
 */
namespace Prisatix.MAUI
{
    /// <summary>
    /// The user's privacy choices.
    /// </summary>
    public class UserPrivacyOptions
    {
        public UserPrivacyOptions(DataCollectionLevel dataCollectionLevel, bool crashReportingOptedIn)
        {
            DataCollectionLevel = dataCollectionLevel;
            CrashReportingOptedIn = crashReportingOptedIn;
        }

        public DataCollectionLevel DataCollectionLevel { get; }

        public bool CrashReportingOptedIn { get; }
    }
}
