/*
 * Sends a GET request and retries immediately, with no delay, until one call completes or the
 * attempt count runs out. Every exception is swallowed, and null is returned after the last
 * failure. A count of zero or less returns null without sending anything. Error status codes don't
 * throw, so they come back as responses and aren't retried. With ResponseHeadersRead, a call
 * finishes once the headers arrive, and the body is read later from the returned message.
 */
using System;
using System.Threading.Tasks;

namespace Tools.Extensions
{
    public static class HttpClientExtension
    {
        public static System.Net.Http.HttpResponseMessage? GetByAttempt(this System.Net.Http.HttpClient client, string url, int attempt)
        {
            for (int i = 0; i < attempt; i++)
            {
                try
                {
                    // Blocks the calling thread until the async request finishes.
                    return client.GetAsync(url, System.Net.Http.HttpCompletionOption.ResponseHeadersRead).GetAwaiter().GetResult();
                }
                catch (Exception)
                { }
            }
            return null;
        }

        public static async Task<System.Net.Http.HttpResponseMessage?> GetByAttemptAsync(this System.Net.Http.HttpClient client, string url, int attempt)
        {
            for (int i = 0; i < attempt; i++)
            {
                try
                {
                    return await client.GetAsync(url, System.Net.Http.HttpCompletionOption.ResponseHeadersRead);
                }
                catch (Exception)
                {  }
            }
            return null;
        }

        /// <summary>
        /// A cancelled token raises an exception that is caught like any other, so the loop runs
        /// out its attempts and returns null instead of throwing.
        /// </summary>
        public static async Task<System.Net.Http.HttpResponseMessage?> GetByAttemptAsync(this System.Net.Http.HttpClient client, string url, int attempt, System.Threading.CancellationToken ct)
        {
            for (int i = 0; i < attempt; i++)
            {
                try
                {
                    return await client.GetAsync(url, System.Net.Http.HttpCompletionOption.ResponseHeadersRead, ct);
                }
                catch (Exception)
                {
                }
            }
            return null;
        }
    }
}
