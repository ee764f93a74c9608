namespace Prisatix.MAUI.Native
{
    /// <summary>
    /// Times one web request that carries a request tag.
    /// </summary>
    public interface IWebRequestTiming
    {
        /// <summary>
        /// Call just before the request is sent.
        /// </summary>
        void StartWebRequestTiming();

        /// <summary>
        /// Call when the request ended without a response.
        /// </summary>
        void StopWebRequestTiming();

        /// <summary>
        /// Call when the response came, with its status code.
        /// </summary>
        void StopWebRequestTiming(string url, int statusCode, string respPhrase);

        /// <summary>
        /// Call when the response came, with its status code and the sizes sent and received.
        /// </summary>
        void StopWebRequestTiming(string url, int statusCode, string respPhrase, long requestSize, long responseSize);
    }
}
