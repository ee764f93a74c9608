/*
 * Wraps one native DTXAction and forwards reports to it only while it is open. The open flag
 * starts true only for a non-null action and is cleared by the first Cancel or LeaveAction. After
 * that, every report or close does nothing and tag requests return an empty string. EnterAction
 * creates a child action with this one as parent.
 */
using Prisatix.MAUI.Binding.iOS;
using Prisatix.MAUI.Native;
using Foundation;

namespace Prisatix.MAUI.iOS
{
    /// <inheritdoc/>
    internal class ActionBinding : IActionBinding
    {
        private readonly DTXAction action;
        private bool isOpen;

        /// <inheritdoc/>
        public ActionBinding(DTXAction action)
        {
            this.action = action;
            // A null native action gives a binding that is closed from the start.
            isOpen = action != null;
        }

        /// <inheritdoc/>
        public void Cancel()
        {
            if (isOpen && action != null)
            {
                action.CancelAction();
                // Clearing the flag makes a second Cancel, or a LeaveAction after Cancel, do
                // nothing.
                isOpen = false;
            }
        }

        /// <inheritdoc/>
        public IActionBinding EnterAction(string actionName)
        {
            // Does not check isOpen, so a child can be entered under a closed parent. A null
            // native result gives a closed child.
            return new ActionBinding(DTXAction.EnterActionWithName(actionName, action));
        }

        /// <inheritdoc/>
        public string GetRequestTag(string url)
        {
            if (isOpen && action != null)
            {
                return action.GetTagForURL(NSUrl.FromString(url));
            }

            // Closed or null actions return an empty tag rather than null.
            return "";
        }

        /// <inheritdoc/>
        public string GetRequestTagHeader()
        {
            // A fixed name, unlike AgentBinding.GetRequestTagHeader, which asks the native
            // library.
            return "x-prisatix";
        }

        /// <inheritdoc/>
        public bool IsActionOpen()
        {
            return isOpen;
        }

        /// <inheritdoc/>
        public void LeaveAction()
        {
            if (isOpen && action != null)
            {
                action.LeaveAction();
                isOpen = false;
            }
        }

        /// <inheritdoc/>
        public void ReportError(string errorName, int errorCode)
        {
            if (isOpen && action != null)
            {
                action.ReportErrorWithName(errorName, errorCode);
            }
        }

        /// <inheritdoc/>
        public void ReportEvent(string eventName)
        {
            if (isOpen && action != null)
            {
                action.ReportEventWithName(eventName);
            }
        }

        /// <inheritdoc/>
        public void ReportValue(string valueName, int value)
        {
            if (isOpen && action != null)
            {
                action.ReportValueWithName(valueName, value);
            }
        }

        /// <inheritdoc/>
        public void ReportValue(string valueName, double value)
        {
            if (isOpen && action != null)
            {
                action.ReportValueWithName(valueName, value);
            }
        }

        /// <inheritdoc/>
        public void ReportValue(string valueName, string value)
        {
            if (isOpen && action != null)
            {
                action.ReportValueWithName(valueName, value);
            }
        }

    }
}
