using System;
using System.Threading;
using System.Threading.Tasks;
using JalroLix.Core;
using OneOf;
using OneOf.Types;

namespace Tangle
{
	/// <summary>
	/// Drives connection as Prepare then Initialize, with Disconnect tearing down; a non-null
	/// LifecycleCancellationTokenSource marks a live or in-progress session.
	/// </summary>
	public abstract class SessionService : Service, IDisposable, ISessionService
	{
		public SessionContext Context { get; private set; }

		// True between a successful Prepare and the Initialize that completes the connect.
		private bool _awaitingInitialize;

		//--------------------------------------------------
		// Constructor
		//--------------------------------------------------

		protected SessionService(ITangleLogger logger)
		: base(logger)
		{
		}
		                                                

		//==============================================================================================================
		// C# Lifecycle
		//==============================================================================================================

		//--------------------------------------------------
		// Public Methods
		//--------------------------------------------------

		// Called by the standard C# object lifecycle. Cannot be async.
		public virtual void Dispose()
		{
			// A non-null source here means Disconnect was skipped, so the release below is the
			// last chance to free it.
			if (LifecycleCancellationTokenSource != null)
				_logger.Warning("Should call Disconnect before calling Dispose");

			// End of code can reaceh here if the service wasnt disconnected before garbage collection.
			// Could potentially happen from repeated exception.
			CancellationTokenSourceUtility.Release(ref LifecycleCancellationTokenSource);
		}

		public async Task<ServiceConnectionResult> Connect(SessionContext context, CancellationToken cancellationToken)
		{
			// Connect is only valid from the disconnected state, where Disconnect has already
			// released the lifecycle source.
			if (LifecycleCancellationTokenSource != null)
				throw new ApplicationException("Cannot Connect. Must first be Disconnect.");

			if (LifecycleCancellationTokenSource != null)
				throw new ApplicationException("LifecycleCancellationTokenSource must be null before calling Connect");

			// Immediate Operations

			// Step 1: Prepare
			ServiceConnectionResult prepareResult = await Prepare(context, cancellationToken);
			// Initialize runs only after Prepare succeeds; on cancel or error the lifecycle source
			// is released so a later Connect can pass its null check.
			return await prepareResult.Match<Task<ServiceConnectionResult>>(
				async prepareSuccess =>
				{
					// Step 2: Initialize
					ServiceConnectionResult initializeResult = await Initialize(cancellationToken);
					return initializeResult.Match<ServiceConnectionResult>(
						initializeSuccess => initializeSuccess,
						initializeCancelled =>
						{
							CancellationTokenSourceUtility.Release(ref LifecycleCancellationTokenSource);
							return initializeCancelled;
						},
						initializeServiceConnectionError =>
						{
							CancellationTokenSourceUtility.Release(ref LifecycleCancellationTokenSource);
							return initializeServiceConnectionError;
						}
					);
				},
				async prepareCancelled =>
				{
					CancellationTokenSourceUtility.Release(ref LifecycleCancellationTokenSource);
					return prepareCancelled;
				},
				async prepareServiceConnectionError =>
				{
					CancellationTokenSourceUtility.Release(ref LifecycleCancellationTokenSource);
					return prepareServiceConnectionError;
				});
		}

		/// <summary>
		/// Sets Context and creates the completion source and lifecycle source that Initialize and
		/// Disconnect rely on, so it must run before Initialize.
		/// </summary>
		public async Task<ServiceConnectionResult> Prepare(SessionContext context, CancellationToken cancellationToken)
		{
			// Edge Cases
			if (IsConnected)
				return new ServiceConnectionError(new AlreadyConnected());

			// Being already connected is reported as an error result, but a second Prepare while
			// connecting throws instead.
			if (IsConnecting)
				throw new ApplicationException("Cannot Prepare again. Connection already in progress.");

			Context = context;

			// Initialization
			ConnectTaskCompletionSource = new TaskCompletionSource<ServiceConnectionResult>();
			LifecycleCancellationTokenSource = new CancellationTokenSource();
			// Linking lets either Disconnect, through the lifecycle source, or the caller's token
			// cancel PrepareInternal.
			CancellationTokenSource linkedCancellation = CancellationTokenSource.CreateLinkedTokenSource(LifecycleCancellationTokenSource.Token, cancellationToken);

			// Immediate Operations

			// Step 1: Prepare. A throw counts as a failed result, so the steps below still run.
			ServiceConnectionResult prepareInternalResult = await ServiceStep.Run(() => PrepareInternal(context, linkedCancellation.Token), _logger);
			// A Disconnect while PrepareInternal ran released the lifecycle source and waits on the
			// connect task, so a success that ignored the cancellation still ends as cancelled.
			if (prepareInternalResult.IsT0 && LifecycleCancellationTokenSource == null)
				prepareInternalResult = new Cancelled();

			// Any non-success result completes the connect task first, so the Disconnect awaited
			// next does not wait on it forever.
			if (!prepareInternalResult.TryPickT0(out _, out OneOf<Cancelled, ServiceConnectionError> error))
			{
				return await error.Match<Task<ServiceConnectionResult>>(
					async cancelled =>
					{
						ConnectTaskCompletionSource.SetResult(cancelled);
						await Disconnect(cancelled);
						return cancelled;
					},
					
					async serviceConnectionError =>
					{
						ConnectTaskCompletionSource.SetResult(serviceConnectionError);
						await Disconnect(serviceConnectionError);
						return serviceConnectionError;
					});
			}

			_awaitingInitialize = true;
			return prepareInternalResult;
		}

		/// <summary>
		/// Requires a prior successful Prepare, since it reads LifecycleCancellationTokenSource and
		/// ConnectTaskCompletionSource.
		/// </summary>
		public async Task<ServiceConnectionResult> Initialize(CancellationToken cancellationToken)
		{
			// Edge Cases
			if (IsConnected)
				return new ServiceConnectionError(new AlreadyConnected());

			// Initialization
			_awaitingInitialize = false;
			CancellationTokenSource linkedCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, LifecycleCancellationTokenSource.Token);

			try
			{
				// Immediate Operations
				
				// Step 3: Initialize (optional). A throw counts as a failed result.
				ServiceConnectionResult initializeResult = await ServiceStep.Run(() => InitializeInternal(linkedCancellation.Token), _logger);
				// As in Prepare: a success after a Disconnect released the lifecycle source is cancelled.
				if (initializeResult.IsT0 && LifecycleCancellationTokenSource == null)
					initializeResult = new Cancelled();
				return await initializeResult.Match<Task<ServiceConnectionResult>>(
					async initializeSuccess =>
					{
						ConnectTaskCompletionSource.SetResult(initializeSuccess);
						// Cleared so a later Disconnect sees no connect in progress and does not
						// await it.
						ConnectTaskCompletionSource = null;

						// Immediately after calling SendServiceConnectedEvent, a ServiceConnectedSignal will be Fired. Before calling SendServiceConnectedEvent, Must have performed IsConnected=true and completed InitializeInternal()
						SendServiceConnectedEvent();
						return initializeSuccess;
					},
					async cancelled =>
					{
						ConnectTaskCompletionSource.SetResult(cancelled);
						ConnectTaskCompletionSource = null;

						await Disconnect(cancelled);
						return cancelled;
					},
					async serviceConnectionError =>
					{
						ConnectTaskCompletionSource.SetResult(serviceConnectionError);
						ConnectTaskCompletionSource = null;

						await Disconnect(serviceConnectionError);
						return serviceConnectionError;
					});
			}
			finally
			{
				linkedCancellation?.Dispose();
			}
		}


		/// <summary>
		/// Returns NotConnected when there is no lifecycle source, so a repeated call is a no-op;
		/// otherwise cancels work, waits for any pending connect, then clears Context and notifies.
		/// </summary>
		public async Task<OneOf<Success, NotConnected>> Disconnect(ServiceDisconnectReason reason)
		{
			// Edge Cases
			if (LifecycleCancellationTokenSource == null)
				return new NotConnected();

			// Immediate Operations

			// Step 1: Cancel Tasks
			CancellationTokenSourceUtility.Release(ref LifecycleCancellationTokenSource);

			// A service that was prepared but never initialized has no step running to wait for.
			if (_awaitingInitialize)
			{
				_awaitingInitialize = false;
				ConnectTaskCompletionSource.TrySetResult(new Cancelled());
				ConnectTaskCompletionSource = null;
			}

			// Step 2: Wait for Connect Task Completion
			if (ConnectTaskCompletionSource != null)
			{
				// Blocks until Prepare or Initialize sets a result; cancelling the lifecycle
				// source above is what lets them finish.
				ServiceConnectionResult connectTaskResult = await ConnectTaskCompletionSource.Task;
				_logger.Warning("SessionService.Disconnect called mid-Connect. Connect task result: " + connectTaskResult.Value);
			}

			// Step 3: Disconnect (optional)
			await DisconnectInternal(reason);

			// Step 4: Clear out ServiceContext
			Context = null;

			// Step4a: Notify
			InvokeServiceDisconnectedEvent(reason);

			return new Success();
		}

		//--------------------------------------------------
		// Internal Methods
		//--------------------------------------------------

		protected virtual Task<ServiceConnectionResult> PrepareInternal(SessionContext sessionContext, CancellationToken cancellationToken)
		{
			// Default steps succeed immediately so subclasses override only what they need.
			return Task.FromResult<ServiceConnectionResult>(new Success());
		}
		
		protected virtual Task<ServiceConnectionResult> InitializeInternal(CancellationToken cancellationToken)
		{
			return Task.FromResult<ServiceConnectionResult>(new Success());
		}

		protected virtual Task DisconnectInternal(ServiceDisconnectReason reason)
		{
			return Task.CompletedTask;
		}
	}
}
