using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;

namespace Tangle
{
	/// <summary>
	/// A queue for requests; create an implementation and call QueueRequest to wait until
	/// the request is allowed to proceed based on the logic of the queue.
	/// </summary>
	public abstract class AbstractQueue<T> : IQueue where T:IQueueable
	{
		/// <summary>
		/// Requests waiting for a turn, kept in arrival order; only the one at index 0 may move to
		/// the sent list.
		/// </summary>
		private List<T> _queuedRequests;
		private List<T> _sentRequests;
		protected ITangleLogger _logger;

		public Action<T> OnRequestQueued;
		public Action<T> OnRequestComplete;

		public int MaxConcurrent { get; set; }
		private bool _wasDisposed = false;

		public uint NumQueued => (uint)_queuedRequests.Count;
		public uint NumSent => (uint)_sentRequests.Count;
		public float Capacity => (float)_sentRequests.Count / (float)MaxConcurrent;
		
		// Running while any request waits or is in flight.
		public bool IsQueueRunning => (_queuedRequests?.Count ?? 0) + (_sentRequests?.Count ?? 0) > 0;
		/// <summary>
		/// A MaxConcurrent of zero means no limit; a disposed queue never reports capacity.
		/// </summary>
		public bool QueueHasCapacity =>
			!_wasDisposed &&
			(MaxConcurrent == 0 || _sentRequests.Count < MaxConcurrent);
		
		
		protected AbstractQueue(ITangleLogger logger)
		{
			_logger = logger;
			
			_queuedRequests = new List<T>();
			_sentRequests = new List<T>();
		}

		/// <summary>
		/// Returns once the request has been dequeued and its OnDequeuedAsync has finished, or once
		/// the queue is disposed. A cancelled token makes Yield throw, and the finally block still
		/// removes the request from both lists.
		/// </summary>
		protected async Task QueueRequest(T request, CancellationToken cancelToken)
		{
			if (_queuedRequests == null || _sentRequests == null)
			{
				throw new ObjectDisposedException("This queue has been disposed.");
			}
			
			try
			{
				_queuedRequests.Add(request);
				OnRequestQueued?.Invoke(request);
				
				// wait until this request is completed or we are at the head of the line
				// and have some space to send
				do
				{ await UniTask.Yield(cancelToken); } 
				while (!_wasDisposed && !(_queuedRequests[0].Equals(request) && QueueHasCapacity));
				
				// The disposed check comes first in the wait loop so it exits before indexing
				// lists that Dispose has set to null.
				if (!_wasDisposed)
				{
					// move from queued to sent
					_queuedRequests.Remove(request);
					_sentRequests.Add(request);
					
					// if this has not previously completed, do the queued behavior which may wait on
					// server responses or other operations (depending on the queue type)
					if (!request.IsComplete) await request.OnDequeuedAsync(cancelToken);
				}
			}
			finally
			{
				// once we are finished, do finalization code then
				// remove this request from all request lists
				if (!_wasDisposed)
				{
					// Skipped after disposal, because the lists are null by then and every request
					// was already disposed.
					request.OnQueueFinalize();
					if (_queuedRequests.Contains(request))
						_queuedRequests.Remove(request);
					if (_sentRequests.Contains(request))
						_sentRequests.Remove(request);

					OnRequestComplete?.Invoke(request);
				}
			}
		}

		public void CancelAndClearAllRequests()
		{
			foreach (var queued in _queuedRequests)
             		{
					if (queued == null)
					{
						continue;
					}

                    	queued.Dispose();
             		}
             		
			foreach (var sent in _sentRequests)
			{
					if (sent == null)
					{
						continue;
					}
                    	sent.Dispose();
			}

         	_queuedRequests?.Clear();
			_sentRequests?.Clear();
		}
		
		public virtual void Dispose()
		{
			CancelAndClearAllRequests();
			
			_queuedRequests = null;
			_sentRequests = null;

			// Set last; waiting requests see it on their next yield and stop without touching the
			// lists.
			_wasDisposed = true;
		}
	}
}
