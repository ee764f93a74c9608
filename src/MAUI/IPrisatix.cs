using System.Collections.Generic;
using Prisatix.MAUI.Native;

namespace Prisatix.MAUI
{
    /// <summary>
    /// What an app reports to the Prisatix agent, through Agent.Instance.
    /// </summary>
    public interface IPrisatix
    {
        /// <summary>
        /// Starts the agent with DTX... keys; DTXApplicationID and DTXBeaconURL are required. A
        /// second start is ignored.
        /// </summary>
        void Start(Dictionary<string, object> configuration);

        /// <summary>
        /// Starts the agent with the configuration. A second start is ignored.
        /// </summary>
        void Start(Configuration configuration);

        /// <summary>
        /// Enters a user action, open until it is left or cancelled.
        /// </summary>
        IActionBinding EnterAction(string actionName);

        /// <summary>
        /// The request tag to send with a web request to the URL.
        /// </summary>
        string GetRequestTag(string url);

        /// <summary>
        /// The name of the HTTP header that carries the request tag.
        /// </summary>
        string GetRequestTagHeader();

        /// <summary>
        /// A timing for a web request to the URL that carries the request tag.
        /// </summary>
        IWebRequestTiming GetWebRequestTiming(string requestTag, string url);

        /// <summary>
        /// Tags the visit with the user.
        /// </summary>
        void IdentifyUser(string user);

        void SetGPSLocation(double latitude, double longitude);

        /// <summary>
        /// The privacy options now in force.
        /// </summary>
        UserPrivacyOptions GetUserPrivacyOptions();

        /// <summary>
        /// Applies the user's privacy choices; crash reporting opt-in also switches the managed
        /// crash handler on or off.
        /// </summary>
        void ApplyUserPrivacyOptions(UserPrivacyOptions options);

        /// <summary>
        /// Sends an event with attributes: strings, ints, bools and arrays of them keep their
        /// type, other values go as text.
        /// </summary>
        void SendEvent(string name, Dictionary<string, object> attributes);

        /// <summary>
        /// Sends a business event of the type with attributes, converted as in SendEvent.
        /// </summary>
        void SendBizEvent(string type, Dictionary<string, object> attributes);

        /// <summary>
        /// Reports a crash, as a custom one or as a native one, and ends the visit.
        /// </summary>
        void ReportCrash(string crashName, string reason, string stacktrace, bool custom);

        /// <summary>
        /// Reports an error that is not tied to a user action.
        /// </summary>
        void ReportError(string errorName, string errorValue, string reason, string stacktrace);

        /// <summary>
        /// Ends the visit; the next data starts a new one.
        /// </summary>
        void EndVisit();

        /// <summary>
        /// Sends the data collected so far.
        /// </summary>
        void FlushEvents();

        /// <summary>
        /// Stops the agent; it can be started again once the native stop has finished.
        /// </summary>
        void Shutdown();
    }
}
