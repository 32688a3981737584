/*
 * Queue of TangleWebRequests that all share one HttpClient with a 30-second timeout.
 * QueueRequestAsync builds a request, hands it to the base queue and returns that same object for
 * the caller to inspect.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Tangle.App.Queue
{
    public class HttpRequestQueue : AbstractQueue<TangleWebRequest>
    {
        #region Constants
        private const double TimeoutSeconds = 30;
        #endregion

        #region ITangleQueue
        private HttpClient _client;
        #endregion

        #region Creation and Destruction Methods
        public HttpRequestQueue(ITangleLogger logger) : base(logger)
        {
            _client = new HttpClient();
            _client.Timeout = TimeSpan.FromSeconds(TimeoutSeconds);
        }

        public async Task<TangleWebRequest> QueueRequestAsync(CancellationToken cancelToken, Uri uri, uint maxRetries = 0,
            Dictionary<string, string> headers = null, HttpMethod method = null)
        {
            // maxRetries becomes the request's MaxAttempts, which caps total attempts, so 0 and 1
            // both allow a single send.
            TangleWebRequest request = new(_client, uri, maxRetries, method, headers);
            await QueueRequest(request, cancelToken);
            return request;
        }

        public override void Dispose()
        {
            base.Dispose();
            _client.Dispose();
            _client = null;
        }
        #endregion
    }
}
