/*
 * Represents one queued HTTP call that the queue runs through OnDequeuedAsync. Each run builds a
 * fresh HttpRequestMessage, sends it with a token linked to the queue's token, and records
 * Response or Exception together with a final Status. A cancellation the caller did not request is
 * treated as a timeout and retried by a recursive call until MaxAttempts is reached, while a
 * caller cancellation is recorded and rethrown. OnQueueFinalize and Dispose mark unfinished
 * requests as Cancelled.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using JalroLix.Core;

namespace Tangle.App.Queue
{
    public class TangleWebRequest : IQueueable
    {
        #region IQueueable Interface
        /// <summary>
        /// Built from the full URI, so two requests for the same URI report the same ID.
        /// </summary>
        public string ID => _uri.ToString();
        
        /// <summary>
        /// Debug information useful for displaying when a request was initially constructed
        /// </summary>
        public string ConstructorStackTrace { get; private set; }

        /// <summary>
        /// Debug information. Useful for plotting duration of individual tasks.
        /// </summary>
        public TimeSpan RequestAge => (_completedTime ?? DateTime.Now) - _generatedTime;
        /// <summary>
        /// Key used to order queue, and also useful for determining delay between requests to the same endpoint.
        /// </summary>
        public string EndPoint => _uri.Host;
        /// <summary>
        /// True for every status other than Queued and Started, including Cancelled, TimedOut and
        /// Error.
        /// </summary>
        public bool IsComplete => Status != QueuedStatus.Started && Status != QueuedStatus.Queued;
        public QueuedStatus Status { get; private set; }
        #endregion

        #region ITangleWebRequest
        public HttpResponseMessage Response { get; private set; }
        public Exception Exception { get; private set; }
        #endregion

        #region ITangleWebRetryRequest
        public uint Attempts { get; private set; }
        public uint MaxAttempts { get; }
        #endregion

        #region Data Members
        private readonly HttpClient _client;
        private readonly Dictionary<string, string> _headers;
        private readonly Uri _uri;
        private readonly HttpMethod _method;

        private CancellationTokenSource _cancelTokenSource;
        #endregion

        //DEBUG INFORMATION//
        private DateTime _generatedTime;
        private DateTime? _completedTime;
        //END DEBUG INFORMATION//

        #region Creation and Destruction Methods

        public TangleWebRequest(HttpClient client, Uri uri,
            uint maxAttempts = 0, HttpMethod method = null, Dictionary<string, string> headers = null)
        {
            ConstructorStackTrace = Environment.StackTrace;
            method ??= HttpMethod.Get;

            _client = client;
            _headers = headers;
            _uri = uri;
            _method = method;
            MaxAttempts = maxAttempts;
            Attempts = 0;
            Status = QueuedStatus.Queued;
            
            /* DEBUG */
            _generatedTime = DateTime.Now;
            /* END DEBUG */
        }
        
        /// <summary>
        /// Execute Web request and recursively call all retry attempts if allowed.
        /// </summary>
        /// <param name="cancelToken"></param>
        public async Task OnDequeuedAsync(CancellationToken cancelToken)
        {
            Status = QueuedStatus.Started;

            // On a retry the source from the first attempt is still set and is reused, since ??=
            // only creates one when the field is null.
            _cancelTokenSource ??= CancellationTokenSource.CreateLinkedTokenSource(cancelToken);

            try
            {
                // A new message is built for each attempt because HttpClient does not send the
                // same HttpRequestMessage twice.
                HttpRequestMessage request = new(_method, _uri);
                if (_headers != null)
                {
                    foreach (KeyValuePair<string, string> header in _headers)
                    {
                        request.Headers.Add(header.Key, header.Value);        
                    }
                }
                
                // Counted before sending, so a timed-out attempt still counts; with MaxAttempts 3
                // the sends are numbered 1, 2 and 3, and the third timeout sets TimedOut.
                Attempts++;
                HttpResponseMessage response = await _client.SendAsync(request, _cancelTokenSource.Token);
                Response = response;
                Status = QueuedStatus.Success;
            }
            catch (OperationCanceledException e)
            {
                // TimedOut - Request timed out (the caller did not cancel). Check if we should retry
                if (!cancelToken.IsCancellationRequested)
                {
                    // Retry
                    if (Attempts < MaxAttempts)
                    {
                        // The inner call sets the final Status and its finally disposes the shared
                        // source, so this frame returns without changing them; its own finally
                        // then finds the source already null.
                        await OnDequeuedAsync(cancelToken);
                        return;
                    }
                    // No Retries allowed/remaining
                    else
                        Status = QueuedStatus.TimedOut;
                }
                // Cancelled - Cancelled via User
                else
                    Status = QueuedStatus.Cancelled;

                // Only the inner exception is kept, and it may be null.
                Exception = e.InnerException;
            }
            catch (Exception e)
            {
                Status = QueuedStatus.Error;
                Exception = e;
            }
            finally
            {
                _completedTime = DateTime.Now;

                _cancelTokenSource?.Dispose();
                _cancelTokenSource = null;

                // Cancellation is rethrown to the awaiting queue after cleanup, using a new
                // OperationCanceledException when no inner exception was recorded.
                if (Status == QueuedStatus.Cancelled)
                    throw Exception ?? new OperationCanceledException(cancelToken);
            }
        }
        
        /// <summary>
        /// Ensures that the requests finalize with a completed status by setting a default.
        /// </summary>
        public void OnQueueFinalize()
        {
            // A request dropped before it ran is still Queued; this turns it into Cancelled so
            // that IsComplete holds.
            if (!IsComplete)
            {
                Status = QueuedStatus.Cancelled;
            }
        }

        public void Dispose()
        {
            // Unlike OnQueueFinalize, this also stamps the completion time so RequestAge stops
            // growing.
            CancellationTokenSourceUtility.Release(ref _cancelTokenSource);
            
            if (!IsComplete)
            {
                Status = QueuedStatus.Cancelled;
                _completedTime = DateTime.Now;
            }
        }
        #endregion

        #region Utility Methods
        private static TimeSpan CalculateExponentialTimeSpan(double step)
        {
            const double base1 = 1;
            const double max = 1.5;
            
            return TimeSpan.FromSeconds(Math.Exp(Math.Log(base1) + step * (Math.Log(max) - Math.Log(base1))));
        }
        #endregion
    }
}
