/*
 * Keeps the cursor positions and visibility of session participants in step over a DarkRift
 * messaging provider. PrepareInternal stores the session context, creates the cancellation source
 * and subscribes the alert handlers and the connection-lost handler, and DisconnectInternal undoes
 * these. InitializeInternal relies on that state: it logs in, fetches the full cursor list,
 * rebuilds the local set of states, then starts a loop that sends the local cursor position every
 * 50 ms while it is visible. Remote cursors change only through incoming alerts, while a change in
 * the local cursor's visibility is sent to the server as a request with a response.
 */
using System;
using JalroLix.Core;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DarkRift;
using Google.Protobuf;
using OneOf;
using OneOf.Types;
using Tangle;
using Tangle.ProtocolBuffers;
using Tangle.ProtocolBuffers.Cursor;
using Tangle.ProtocolBuffers.LogIn;
using Tangle.ProtocolBuffers.Server;
using TangleDarkRiftCommon;
using ClientDisconnectedAlert = Tangle.ProtocolBuffers.Server.ClientDisconnectedAlert;
using ClientLoggedInAlert = Tangle.ProtocolBuffers.Server.ClientLoggedInAlert;

public class DarkRiftCursorStatesProvider : AbstractCursorStatesProvider
{
    private readonly DarkRiftMessagingProvider _messagingProvider;

    private readonly ITangleLogger _logger;

    /// <summary>
    /// Set in PrepareInternal; its User.userId is what marks the local cursor in every handler
    /// below.
    /// </summary>
    private SessionContext _sessionContext;

    /// <summary>
    /// Comes from the login response and is sent as a string in each periodic position update.
    /// </summary>
    private TangleSessionId _assignedSessionId;

    /// <summary>
    /// Its token stops the update loop and cancels pending visibility requests; DisconnectInternal
    /// releases it.
    /// </summary>
    private CancellationTokenSource _disconnectCancellationTokenSource;

    /// <summary>
    /// Holds the running update loop, which is started at the end of InitializeInternal.
    /// </summary>
    private Task _cursorStateChangeUpdateTask;

    public DarkRiftCursorStatesProvider(DarkRiftMessagingProvider darkRiftMessagingProvider, ITangleLogger logger) : base(logger)
    {
        _messagingProvider = darkRiftMessagingProvider;
        _logger = logger;
    }

    protected override Task<ServiceConnectionResult> PrepareInternal(SessionContext sessionContext, CancellationToken cancellationToken)
    {
        // A new source is created on each preparation, so preparing again after a disconnect
        // released the old one gives a live token.
        _disconnectCancellationTokenSource = new CancellationTokenSource();
        _sessionContext = sessionContext;

        // Each subscription here is matched by a removal in DisconnectInternal.
        _messagingProvider.ServiceDisconnected += OnDarkRiftConnectionLost;

        _messagingProvider.AddListener<ClientLoggedInAlert>(ProcessClientLoggedInAlert);
        _messagingProvider.AddListener<ClientDisconnectedAlert>(ProcessClientDisconnectedAlert);
        _messagingProvider.AddListener<CursorStateChangeAlert>(ProcessCursorStateChangeAlert);

        // No network work happens at this stage, so success is reported at once.
        return Task.FromResult(new ServiceConnectionResult(new Success()));
    }

    protected override async Task DisconnectInternal(ServiceDisconnectReason reason)
    {
        await base.DisconnectInternal(reason);

        // Stop the loop.
        CancellationTokenSourceUtility.Release(ref _disconnectCancellationTokenSource);

        if (_messagingProvider != null)
        {
            // Stop listening to change events and messages.
            _messagingProvider.RemoveListener<CursorStateChangeAlert>(ProcessCursorStateChangeAlert);
            _messagingProvider.RemoveListener<ClientLoggedInAlert>(ProcessClientLoggedInAlert);
            _messagingProvider.RemoveListener<ClientDisconnectedAlert>(ProcessClientDisconnectedAlert);
            _messagingProvider.ServiceDisconnected -= OnDarkRiftConnectionLost;
        }
    }

    protected override async Task<ServiceConnectionResult> InitializeInternal(CancellationToken cancellationToken)
    {
        ServiceConnectionResult baseResult = await base.InitializeInternal(cancellationToken);

        // Cancellation or an error from base initialization is passed on unchanged, and login is
        // attempted only after base success.
        if (baseResult.TryPickT1(out Cancelled cancelled, out OneOf<Success, ServiceConnectionError> _)) return new ServiceConnectionResult(cancelled);
        if (baseResult.TryPickT2(out ServiceConnectionError baseInitializeError, out OneOf<Success, Cancelled> _)) return new ServiceConnectionResult(baseInitializeError);

        #region LogIn

        LogInRequest logInRequest = new LogInRequest
        {
            AuthToken = _sessionContext.User.authToken,
            UniqueIdentifier = _sessionContext.User.userId.ToString()
        };

        OneOf<LogInResponse, DarkRiftMessagingProvider.RequestTransmissionError, DarkRiftMessagingProvider.ResponseTimeoutError> logInResult =
            await _messagingProvider.SendRequestForResponse<LogInResponse>(logInRequest, cancellationToken);

        // Both failure kinds are cast through ClientError into ServiceConnectionError, so the
        // caller gets a single error type.
        if (!logInResult.TryPickT0(out LogInResponse logInResponse, out OneOf<DarkRiftMessagingProvider.RequestTransmissionError, DarkRiftMessagingProvider.ResponseTimeoutError> logInError))
        {
            string errorMsg = logInError.Match(e => "Request transmission error.", e => "Response timeout error");
            if (logInError.TryPickT0(out DarkRiftMessagingProvider.RequestTransmissionError requestTransmissionError, out DarkRiftMessagingProvider.ResponseTimeoutError responseTimeoutError)) return new ServiceConnectionResult((ServiceConnectionError)(ClientError)requestTransmissionError);
            return new ServiceConnectionResult((ServiceConnectionError)(ClientError)responseTimeoutError);
        }

        // Kept for the update loop, which tags every position update with it.
        _assignedSessionId = (TangleSessionId)logInResponse.AssignedSessionId;
        #endregion

        #region Initial Cursor State Fetch
        // Reached only after login succeeds; asks the server for the full current cursor set.
        CursorProviderConnectRequest cursorStatesRequestPayload = new CursorProviderConnectRequest { TangleUserId = _sessionContext.User.userId };

        OneOf<CursorProviderConnectResponse, DarkRiftMessagingProvider.RequestTransmissionError, DarkRiftMessagingProvider.ResponseTimeoutError> cursorProviderConnectResult =
            await _messagingProvider.SendRequestForResponse<CursorProviderConnectResponse>(cursorStatesRequestPayload, cancellationToken);

        if (!cursorProviderConnectResult.TryPickT0(out CursorProviderConnectResponse cursorProviderConnectResponse, out OneOf<DarkRiftMessagingProvider.RequestTransmissionError, DarkRiftMessagingProvider.ResponseTimeoutError> cursorProviderConnectError))
        {
            if (cursorProviderConnectError.TryPickT0(out DarkRiftMessagingProvider.RequestTransmissionError requestTransmissionError, out DarkRiftMessagingProvider.ResponseTimeoutError responseTimeoutError)) return new ServiceConnectionResult((ServiceConnectionError)(ClientError)requestTransmissionError);
            return new ServiceConnectionResult((ServiceConnectionError)(ClientError)responseTimeoutError);
        }

        // States are rebuilt from the response before the update loop starts.
        ProcessCursorProviderConnectResponse(cursorProviderConnectResponse);
        #endregion

        // Not awaited: initialization reports success while the loop runs until the disconnect
        // token is cancelled.
        _cursorStateChangeUpdateTask = CursorStateUpdateLoop(_disconnectCancellationTokenSource.Token);

        return new ServiceConnectionResult(new Success());
    }

    /// <summary>
    /// An event handler is async void, so an exception escaping it reaches no awaiting caller; it
    /// is caught and logged here.
    /// </summary>
    private async void OnDarkRiftConnectionLost(Service service, ServiceDisconnectReason reason)
    {
        try
        {
            // Any loss of the DarkRift connection is turned into a ConnectionLostError and a full
            // Disconnect of this service.
            await Disconnect((ServiceConnectionError)(ClientError)new ConnectionLostError(""));
        }
        catch (Exception e)
        {
            _logger.Exception(e);
        }
    }

    private void ProcessCursorProviderConnectResponse(CursorProviderConnectResponse cursorProviderConnectResponse)
    {
        _logger.Info("DarkRiftCursorStatesProvider CursorStatesResponse received");

        // An empty list is logged but not rejected, and the existing states are still cleared
        // below.
        if (cursorProviderConnectResponse.CursorStates.Count <= 0)
        {
            _logger.Error("empty cursor data dictionary sent from server");
        }

        // Remove the current states. We could be clever about this, but we'll just brute-force it for now.
        ICursorState[] currentStates = CursorStates.Values.ToArray();
        // Loops over a copied array so it does not enumerate the collection it removes from;
        // unsubscribing first means a discarded state can no longer trigger a visibility request.
        foreach (ICursorState cursorState in currentStates)
        {
            cursorState.PositionChanged -= OnCursorStatePositionChanged;
            cursorState.IsVisibleChanged -= OnLocalCursorStateIsVisibleChanged;

            RemoveCursorState(cursorState.TangleUserId);
        }

        if (CursorStates.Count != 0) _logger.Error("CursorStates list should be empty at this point.");

        // The map keys are ignored; user and session ids come from each value.
        foreach ((string _, ClientCursorData clientCursorData) in cursorProviderConnectResponse.CursorStates)
        {
            CursorState cursorState = new CursorState((TangleUserId)clientCursorData.TangleUserId, (TangleSessionId)clientCursorData.TangleSessionId);

            // Only the local cursor is subscribed, since remote cursors are written by alerts and
            // must not be sent back to the server.
            if (cursorState.TangleUserId == _sessionContext.User.userId)
            {
                cursorState.PositionChanged += OnCursorStatePositionChanged;
                cursorState.IsVisibleChanged += OnLocalCursorStateIsVisibleChanged;
            }

            OneOf<Success, DuplicateIdError, DuplicateLocalModelError> addCursorStateResult = AddCursorState(cursorState);

            // A duplicate is logged, not thrown, and the remaining entries are still added.
            if (!addCursorStateResult.TryPickT0(out _, out OneOf<DuplicateIdError, DuplicateLocalModelError> error))
            {
                _logger.Error(addCursorStateResult.ToString());
            }
        }
    }

    private void ProcessCursorStateChangeAlert(CursorStateChangeAlert cursorStateChangeAlert)
    {
        foreach (ClientCursorData cursorData in cursorStateChangeAlert.CursorData)
        {
            // An alert for a user not yet added, for example one not yet seen in a login alert, is
            // logged and skipped.
            if (!CursorStates.TryGetValue(cursorData.TangleUserId, out ICursorState cursorState))
            {
                _logger.Error($"Received CursorStateChangeAlert for unrecognized tangleUserId [{cursorData.TangleUserId}]");
                continue;
            }
            // This client owns the local cursor, so the server's copy of it is ignored rather than
            // overwriting the local position.
            if (cursorData.TangleUserId == _sessionContext.User.userId) // Don't update ourselves
            {
                continue;
            }

            // Only X and Y are set; the setters raise change events only when the value actually
            // differs.
            cursorState.Position = new Float3(cursorData.CursorX, cursorData.CursorY);
            cursorState.IsVisible = cursorData.IsCursorVisible;
        }
    }

    private void ProcessClientLoggedInAlert(ClientLoggedInAlert clientLoggedInAlert)
    {
        CursorState cursorState = new CursorState((TangleUserId)clientLoggedInAlert.TangleUserId, (TangleSessionId)clientLoggedInAlert.SessionId);
        // The local cursor may arrive here too, and is subscribed as in the connect response.
        if (cursorState.TangleUserId == _sessionContext.User.userId)
        {
            cursorState.PositionChanged += OnCursorStatePositionChanged;
            cursorState.IsVisibleChanged += OnLocalCursorStateIsVisibleChanged;
        }
        // A user already added from the connect response ends here as a duplicate, which is only
        // logged.
        OneOf<Success, DuplicateIdError, DuplicateLocalModelError> addCursorStateResult = AddCursorState(cursorState);


        if (!addCursorStateResult.TryPickT0(out _, out OneOf<DuplicateIdError, DuplicateLocalModelError> error))
        {
            _logger.Error(addCursorStateResult.ToString());
        }
    }

    private void ProcessClientDisconnectedAlert(ClientDisconnectedAlert clientDisconnectedAlert)
    {
        // Removal is by user id; a false result, meaning no state was removed, is logged.
        bool removed = RemoveCursorState(clientDisconnectedAlert.TangleUserId);

        if (!removed) _logger.Error("local cursor state not removed");
    }

    /// <summary>
    /// Position changes send nothing themselves, because the update loop sends the position every
    /// 50 ms; this handler only checks that the subscription is for the local cursor.
    /// </summary>
    private void OnCursorStatePositionChanged(ICursorState cursorState, Float3 position)
    {
        if (!(cursorState.TangleUserId == _sessionContext.User.userId)) _logger.Error("Why are we subscribed to non-local cursor property change events?");
    }

    private async void OnLocalCursorStateIsVisibleChanged(ICursorState cursorState, bool isVisible)
    {
        if (cursorState.TangleUserId != _sessionContext.User.userId)
        {
            _logger.Error("Why are we subscribed to non-local cursor property change events?");
            return;
        }

        #region Send CursorStateChangeRequest / CursorStateChangeResponse
        // Visibility and the current position go together in one request.
        CursorStateChangeRequest changeRequestPayload = new CursorStateChangeRequest
        {
            IsCursorVisible = cursorState.IsVisible,
            CursorX = cursorState.Position.X,
            CursorY = cursorState.Position.Y,
        };

        OneOf<CursorStateChangeResponse, DarkRiftMessagingProvider.RequestTransmissionError, DarkRiftMessagingProvider.ResponseTimeoutError> result =
            await _messagingProvider.SendRequestForResponse<CursorStateChangeResponse>(changeRequestPayload, _disconnectCancellationTokenSource.Token);

        // Failures are only logged: there is no retry, and the local state keeps its new
        // visibility.
        result.Switch(
            cursorStateChangeResponse =>
            {
                // Change successful.
            },
            requestTransmissionError =>
            {
                _logger.Error(requestTransmissionError);
            },
            responseTimeoutError =>
            {
                _logger.Error(responseTimeoutError);
            });
        #endregion
    }

    private async Task CursorStateUpdateLoop(CancellationToken cancellationToken)
    {
        try
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                // Nothing is sent while the cursor is hidden or before a local state exists;
                // becoming hidden is reported through the visibility request instead.
                if (LocalCursorState != null && LocalCursorState.IsVisible)
                {
                    CursorStateChangeUpdate cursorStateChangeUpdatePayload = new CursorStateChangeUpdate
                    {
                        TangleSessionId = _assignedSessionId.ToString(),
                        CursorX = LocalCursorState.Position.X,
                        CursorY = LocalCursorState.Position.Y,
                    };
                    // Sent unreliably because a lost update is replaced by the next one about 50
                    // ms later.
                    _messagingProvider.SendMessage(cursorStateChangeUpdatePayload, SendMode.Unreliable);
                }

                // About 20 updates per second; on cancellation the delay throws
                // OperationCanceledException, which ends the loop through the catch below.
                await Task.Delay(TimeSpan.FromMilliseconds(50), cancellationToken);
            }
        }
        catch (OperationCanceledException)
        {
            // Expected
        }
    }
}
