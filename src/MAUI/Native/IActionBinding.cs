namespace Prisatix.MAUI.Native
{
    /// <summary>
    /// A user action, open from EnterAction until LeaveAction or Cancel; a closed action
    /// reports nothing.
    /// </summary>
    public interface IActionBinding
    {
        /// <summary>
        /// Closes the action without reporting it.
        /// </summary>
        void Cancel();

        /// <summary>
        /// Enters a child action of this one.
        /// </summary>
        IActionBinding EnterAction(string actionName);

        /// <summary>
        /// The request tag that ties a web request to this action; "" once it is closed.
        /// </summary>
        string GetRequestTag(string url);

        /// <summary>
        /// The name of the HTTP header that carries the request tag.
        /// </summary>
        string GetRequestTagHeader();

        bool IsActionOpen();

        /// <summary>
        /// Closes and reports the action.
        /// </summary>
        void LeaveAction();

        void ReportError(string errorName, int errorCode);

        void ReportEvent(string eventName);

        void ReportValue(string valueName, int value);

        void ReportValue(string valueName, double value);

        void ReportValue(string valueName, string value);
    }
}
