namespace Prisatix.MAUI.Native
{
    /// <summary>
    /// The timing of one tagged web request, on the platform's native agent.
    /// </summary>
    internal interface IWebRequestTimingBinding
    {
        void StartWebRequestTiming();

        /// <summary>
        /// Stops the timing without a response.
        /// </summary>
        void StopWebRequestTiming();

        void StopWebRequestTiming(string url, int statusCode, string respPhrase);

        void StopWebRequestTiming(string url, int statusCode, string respPhrase, long requestSize, long responseSize);
    }
}
