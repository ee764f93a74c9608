/*
 * Forwards timing start and stop calls to one native DTXWebRequestTiming, which
 * AgentBinding.GetWebRequestTiming creates with a request tag and URL.
 */
using Prisatix.MAUI.Binding.iOS;
using Prisatix.MAUI.Native;

namespace Prisatix.MAUI.iOS
{
    /// <inheritdoc/>
    internal class WebRequestTimingBinding : IWebRequestTimingBinding
    {
        private readonly DTXWebRequestTiming webRequestTiming;

        /// <inheritdoc/>
        public WebRequestTimingBinding(DTXWebRequestTiming webRequestTiming)
        {
            this.webRequestTiming = webRequestTiming;
        }

        /// <inheritdoc/>
        public void StartWebRequestTiming()
        {
            webRequestTiming.StartWebRequestTiming();
        }

        /// <inheritdoc/>
        public void StopWebRequestTiming()
        {
            // Stops with a null response code.
            webRequestTiming.StopWebRequestTiming(null);
        }

        /// <inheritdoc/>
        public void StopWebRequestTiming(string url, int statusCode, string respPhrase)
        {
            // url and respPhrase are dropped, and only the status code is passed, as its decimal
            // string: 404 becomes "404".
            webRequestTiming.StopWebRequestTiming(statusCode.ToString());
        }

        /// <inheritdoc/>
        public void StopWebRequestTiming(string url, int statusCode, string respPhrase, long requestSize, long responseSize)
        {
            // The request and response sizes are passed through unchanged, beside the status code
            // string.
            webRequestTiming.StopWebRequestTiming(statusCode.ToString(), requestSize, responseSize);
        }
    }
}
