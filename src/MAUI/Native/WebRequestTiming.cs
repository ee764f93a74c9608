/*
 * Wraps the timing of one native request: each call first writes a debug line naming the method
 * and its arguments, then forwards to the IWebRequestTimingBinding with the same arguments,
 * unchanged. The debug line appears only when the logger is at LogLevel.ALL, but the forward
 * happens either way. The call order, one start and then one stop, is left to the caller and the
 * binding; nothing here checks it.
 */
namespace Prisatix.MAUI.Native
{
    /// <inheritdoc/>
    internal class WebRequestTiming : IWebRequestTiming
    {
        private readonly ILogger logger;
        private readonly IWebRequestTimingBinding binding;

        internal WebRequestTiming(ILogger logger, IWebRequestTimingBinding binding)
        {
            this.logger = logger;
            this.binding = binding;
        }

        /// <inheritdoc/>
        public void StartWebRequestTiming()
        {
            logger.Debug($"{this} StartWebRequestTiming()");
            binding.StartWebRequestTiming();
        }

        /// <inheritdoc/>
        public void StopWebRequestTiming()
        {
            logger.Debug($"{this} StopWebRequestTiming()");
            binding.StopWebRequestTiming();
        }

        /// <inheritdoc/>
        public void StopWebRequestTiming(string url, int statusCode, string respPhrase)
        {
            logger.Debug($"{this} StopWebRequestTiming({url}, {statusCode}, {respPhrase})");
            binding.StopWebRequestTiming(url, statusCode, respPhrase);
        }

        /// <inheritdoc/>
        public void StopWebRequestTiming(string url, int statusCode, string respPhrase, long requestSize, long responseSize)
        {
            logger.Debug($"{this} StopWebRequestTiming({url}, {statusCode}, {respPhrase}, {requestSize}, {responseSize})");
            binding.StopWebRequestTiming(url, statusCode, respPhrase, requestSize, responseSize);
        }
    }
}
