/*
 * Connects to the matchmaker over DarkRift during PrepareInternal and then routes incoming
 * messages to typed listeners. The DarkRift receive callback decodes each message into a protobuf
 * object chosen by its tag and queues it. MessagePublishingLoop takes at most one message per
 * frame and dispatches it by runtime type to delegates registered through AddListener.
 * SendRequestForResponse stamps a fresh RequestId, waits for a reply of the expected type carrying
 * the same id, and gives up after a timeout. DisconnectInternal stops the loop, empties both
 * queues and detaches from the client.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using JalroLix.Core;
using Cysharp.Threading.Tasks;
using DarkRift;
using DarkRift.Client;
using Google.Protobuf;
using Google.Protobuf.Reflection;
using OneOf;
using OneOf.Types;
using TangleDarkRiftCommon;

namespace Tangle
{
    /// <summary>
    ///     Handles the process of connecting to our DarkRift Matchmaker server instance.
    ///     Also responsible for routing network messages sent through the DarkRift server to their respective controllers.
    /// </summary>
    public class DarkRiftMessagingProvider : SessionService
    {
        private TangleEnvironmentSettings _tangleEnvironmentSettings;
        private DarkRiftClient _darkRiftClient;
        private SessionContext _sessionContext;
        private Task _messageLoopTask;
        private CancellationTokenSource _messageLoopCancellationTokenSource;
        /// <summary>
        /// The receive callback fills this queue and MessagePublishingLoop empties it. A concurrent
        /// queue lets the callback enqueue while the loop dequeues.
        /// </summary>
        private readonly ConcurrentQueue<IMessage> _messageInbox = new ConcurrentQueue<IMessage>();
        /// <summary>
        /// Holds messages that have already been dispatched. They are only ever dequeued and
        /// dropped, either in the receive callback or on disconnect.
        /// </summary>
        private readonly ConcurrentQueue<IMessage> _finishedMessages = new ConcurrentQueue<IMessage>();
        /// <summary>
        /// The counter is incremented before use, so the first request id is 1 and 0 is never sent
        /// as an id.
        /// </summary>
        private uint _nextAvailableRequestId = 0;
        /// <summary>
        /// Holds one combined multicast delegate per message type, which RaiseNetworkMessageEvent
        /// looks up by exact runtime type.
        /// </summary>
        private readonly Dictionary<Type, NonGenericDelegate> _triggerDelegates = new Dictionary<Type, NonGenericDelegate>();
        /// <summary>
        /// Maps each caller's typed listener to its untyped wrapper. RemoveListener needs this map
        /// to unsubscribe the same wrapper instance.
        /// </summary>
        private readonly Dictionary<Delegate, NonGenericDelegate> _externalToWrappedDelegates = new Dictionary<Delegate, NonGenericDelegate>();

        public DarkRiftMessagingProvider(TangleEnvironmentSettings tangleEnvironmentSettings, ITangleLogger logger) :
            base(logger)
        {
            _tangleEnvironmentSettings = tangleEnvironmentSettings;
        }

        protected override async Task<ServiceConnectionResult> PrepareInternal(SessionContext sessionContext,
            CancellationToken cancellationToken)
        {
            // The base result has three cases. Cancellation and errors from the base are passed
            // straight back before any connection is attempted.
            ServiceConnectionResult baseResult =
                await base.PrepareInternal(sessionContext, cancellationToken);
            if (baseResult.TryPickT1(out Cancelled cancelled, out OneOf<Success, ServiceConnectionError> _))
                return cancelled;
            if (baseResult.TryPickT2(out ServiceConnectionError error, out OneOf<Success, Cancelled> _))
                return error;

            _sessionContext = sessionContext;
            // A failed connect or a cancellation surfaces as an exception from this await, not as
            // a ServiceConnectionError result.
            DarkRiftClient darkRiftClient = await ConnectAsyncWrapperTask(cancellationToken);
            _darkRiftClient = darkRiftClient;
            _darkRiftClient.MessageReceived += OnDarkRiftClient_MessageReceived;
            _darkRiftClient.Disconnected += OnDarkRiftClient_Disconnected;


            _messageLoopCancellationTokenSource = new CancellationTokenSource();
            // The loop is started but not awaited here. DisconnectInternal awaits the stored task.
            _messageLoopTask = MessagePublishingLoop(_messageLoopCancellationTokenSource.Token);

            return new Success();
        }

        private async Task<DarkRiftClient> ConnectAsyncWrapperTask(CancellationToken cancellationToken)
        {
            // Turns DarkRift's callback-style ConnectInBackground into an awaitable task.
            TaskCompletionSource<DarkRiftClient> tcs = new TaskCompletionSource<DarkRiftClient>();
            DarkRiftClient darkRiftClient = new DarkRiftClient();
            // If the token fires before the connect callback, the client is disconnected and the
            // awaiting caller sees a cancellation.
            CancellationTokenRegistration registrationHandle = cancellationToken.Register(() =>
            {
                darkRiftClient.Disconnect();
                tcs.SetCanceled();
            });
            // First throws only when the host resolves to no IPv4 address; with several, the first
            // one is used.
            IPAddress darkRiftServerIpAddress = Dns.GetHostAddresses(_tangleEnvironmentSettings.MatchmakerServerUri.Host)
                .First(ip => ip.AddressFamily == AddressFamily.InterNetwork);
            // The callback runs once the attempt ends. A null exception means the connection
            // succeeded and the client is returned.
            darkRiftClient.ConnectInBackground(darkRiftServerIpAddress, _tangleEnvironmentSettings.MatchmakerServerUri.Port, true,
                (Exception e) =>
                {
                    // The cancellation registration is disposed first, so a late cancellation no
                    // longer cancels a task this callback is about to complete.
                    registrationHandle.Dispose();
                    if (e != null)
                    {
                        tcs.TrySetException(e);
                        return;
                    }

                    tcs.TrySetResult(darkRiftClient);
                });
            DarkRiftClient readyClient = await tcs.Task;

            return readyClient;
        }

        protected override async Task DisconnectInternal(ServiceDisconnectReason reason)
        {
            await base.DisconnectInternal(reason);
            // The loop exits only once its token reports cancellation. It is then awaited, and an
            // OperationCanceledException from it is ignored, so no dispatch is still running when
            // the queues are emptied below.
            CancellationTokenSourceUtility.Release(ref _messageLoopCancellationTokenSource);
            if (_messageLoopTask != null)
            {
                try
                {
                    await _messageLoopTask;
                }
                catch (OperationCanceledException)
                {
                }

                _messageLoopTask = null;
            }

            // Drain the queues
            while (_messageInbox.TryDequeue(out IMessage _))
            {
            }

            while (_finishedMessages.TryDequeue(out IMessage finishedMessage))
            {
            }

            if (_darkRiftClient != null)
            {
                _darkRiftClient.MessageReceived -= OnDarkRiftClient_MessageReceived;
                _darkRiftClient.Disconnected -= OnDarkRiftClient_Disconnected;
                // The handlers are removed before Disconnect, so this call does not re-enter
                // OnDarkRiftClient_Disconnected. A false return is only logged.
                bool disconnectSuccess = _darkRiftClient.Disconnect();
                if (!disconnectSuccess)
                    _logger.Exception(new ApplicationException("WHAT?!?"));

                _darkRiftClient = null;
            }
        }

        private void OnDarkRiftClient_Disconnected(object sender, DisconnectedEventArgs e)
        {
            // Sends a drop by the server through the service's own Disconnect path, with
            // RequestedDisconnect as the reason.
            Disconnect(new RequestedDisconnect());
        }

        public bool SendMessage(IMessage protoBufMessage, SendMode sendMode = SendMode.Unreliable)
        {
            // The tag comes from the runtime type of the message. The receiving side uses the same
            // tag to pick a constructor.
            NetworkMessageTag protobufMessageTag =
                NetworkMessageMaps.GetTagForMessageType(protoBufMessage.GetType());

            // Construct DarkRift equivalents
            using DarkRiftWriter darkRiftWriter = DarkRiftWriter.Create();
            // The protobuf bytes are written as a single byte array, which
            // OnDarkRiftClient_MessageReceived reads back with ReadBytes. The result is DarkRift's
            // send result, sent unreliably by default.
            darkRiftWriter.Write(protoBufMessage.ToByteArray());
            using DarkRift.Message darkRiftMessage =
                DarkRift.Message.Create((ushort)protobufMessageTag, darkRiftWriter);

            // Send to server
            return _darkRiftClient.SendMessage(darkRiftMessage, sendMode);
        }

        /// <summary>
        /// Makes our best effort to get a response that matches the type of TExpectedResponsePayload before timing out with a ResponseTimeoutError, or failing to send the request with a RequestTransmissionError
        /// </summary>
        /// <typeparam name="TExpectedResponsePayload">Must impelment requestId</typeparam>
        public async Task<OneOf<TExpectedResponsePayload, RequestTransmissionError, ResponseTimeoutError>>
            SendRequestForResponse<TExpectedResponsePayload>(IMessage requestPayload, CancellationToken cancellationToken)
            where TExpectedResponsePayload : IMessage, new()
        {
            // The RequestId field is found by name through protobuf reflection and set on the
            // caller's own payload object, so that object is modified.
            MessageDescriptor outgoingPayloadMeta = requestPayload.Descriptor;
            FieldDescriptor requestIdField = outgoingPayloadMeta.FindFieldByName("RequestId");
            if (requestIdField == null)
                throw new ArgumentException("Payload must contain a RequestId field");
            // For example, if the counter is at 4, this request gets id 5 and the counter stays at
            // 5.
            uint outgoingRequestId = ++_nextAvailableRequestId;
            requestIdField.Accessor.SetValue(requestPayload, outgoingRequestId);

            // This instance supplies the expected type; each matching-tag message is decoded into
            // its own fresh instance.
            TExpectedResponsePayload responsePayload = new TExpectedResponsePayload();
            uint responseRequestId = 0;
            // Only the expected response type is checked here, on an empty instance. It must
            // expose a RequestId, or every reply would be unreadable.
            if (!NetworkMessageMaps.TryGetRequestIdFromMessage(responsePayload, ref responseRequestId))
                throw new ArgumentException("Expected response message must contain a RequestId field");

            // The local handler completes this on a matching reply. It is cancelled when either
            // the caller's token or the timeout passed as 10 to FromSeconds fires, and both
            // cancellations come back as ResponseTimeoutError.
            TaskCompletionSource<TExpectedResponsePayload> taskCompletionSource =
                new TaskCompletionSource<TExpectedResponsePayload>();
            
            // This handler runs alongside OnDarkRiftClient_MessageReceived on the same client, so
            // a matching reply is also queued for ordinary listeners.
            void DarkRiftClient_MessageReceived(object sender, MessageReceivedEventArgs messageReceivedEventArgs)
            {
                NetworkMessageTag expectedTag = NetworkMessageMaps.GetTagForMessageType(responsePayload.GetType());

                // The message type doesn't match... this isn't the response we want.
                if (messageReceivedEventArgs.Tag != (int)expectedTag)
                    return;

                // Only messages carrying the expected tag get this far to be decoded.
                using (DarkRift.Message message = messageReceivedEventArgs.GetMessage())
                {
                    using DarkRiftReader reader = message.GetReader();
                    byte[] bytes = reader.ReadBytes();
                    // Each message is decoded into its own instance, so a foreign response leaves nothing behind.
                    TExpectedResponsePayload incomingPayload = new TExpectedResponsePayload();
                    incomingPayload.MergeFrom(bytes);
                    // we have the right message type... but is this the response matching our request?
                    uint incomingRequestId = 0;
                    // A reply of the right type that carries another request's id is ignored.
                    // Concurrent requests of the same type therefore each wait for their own id.
                    if (!NetworkMessageMaps.TryGetRequestIdFromMessage(incomingPayload, ref incomingRequestId))
                        return;

                    if (outgoingRequestId != incomingRequestId)
                        // This message is not the response to the request we sent... so keep waiting
                        return;

                    // Resumes the await below. The handler stays attached until the finally block
                    // removes it.
                    taskCompletionSource.SetResult(incomingPayload);
                }
            }


            // Create the timeout token so this routine doesn't await forever. 
            using LinkedTimeoutCancelTokenSource timeoutTokenSource =
                LinkedTimeoutCancelTokenSource.FromSeconds(cancellationToken, 10);

            // bind a continuation to the tcs so when a success or failure is set, it also sets a cooresponding result
            await using CancellationTokenRegistration timeoutRegistration =
                timeoutTokenSource.Token.Register(() => taskCompletionSource.SetCanceled());

            // We want to start listening for responses *BEFORE* we send our request
            DarkRiftClient requestClient = _darkRiftClient;
            // Listening starts before the send, so a reply that arrives immediately is not missed.
            // The client is held in requestClient so that the same instance is unsubscribed later.
            requestClient.MessageReceived += DarkRiftClient_MessageReceived;

            Type outgoingMessageType = requestPayload.GetType();
            NetworkMessageTag outgoingMessageTag = NetworkMessageMaps.GetTagForMessageType(requestPayload.GetType());
            using DarkRiftWriter darkRiftWriter = DarkRiftWriter.Create();
            darkRiftWriter.Write(requestPayload.ToByteArray());
            using DarkRift.Message darkRiftMessage =
                DarkRift.Message.Create((ushort)outgoingMessageTag, darkRiftWriter);

            // The request is sent reliably, whatever default SendMessage uses.
            bool sendSuccess = _darkRiftClient.SendMessage(darkRiftMessage, SendMode.Reliable);
            if (!sendSuccess)
            {
                // When the send fails, the method returns at once without waiting for any reply.
                _darkRiftClient.MessageReceived -= DarkRiftClient_MessageReceived;
                return new RequestTransmissionError();
            }

            try
            {
                // A cancellation from the timeout or the caller's token surfaces here as
                // OperationCanceledException, because TaskCanceledException derives from it.
                TExpectedResponsePayload response = await taskCompletionSource.Task;
                return response;
            }
            catch (OperationCanceledException)
            {
                return new ResponseTimeoutError();
            }
            finally
            {
                // Runs on every exit path after the send, so per-request handlers do not pile up
                // on the client.
                requestClient.MessageReceived -= DarkRiftClient_MessageReceived;
            }
        }

        private void OnDarkRiftClient_MessageReceived(object sender, DarkRift.Client.MessageReceivedEventArgs e)
        {
            using DarkRift.Message darkRiftMessage = e.GetMessage();
            using DarkRiftReader reader = darkRiftMessage.GetReader();
            // The tag decides which protobuf type is constructed, and the bytes are then merged
            // into that empty instance.
            NetworkMessageMaps.IMessageConstructor constructor =
                NetworkMessageMaps.GetConstructorForTag((NetworkMessageTag)e.Tag);
            IMessage protoBufMessage = constructor();
            protoBufMessage.MergeFrom(reader.ReadBytes());
            // After enqueueing, this callback also drops the messages the loop has already
            // dispatched.
            _messageInbox.Enqueue(protoBufMessage);

            // Drain out messages that were finished (or explicitly forgone) in the last cycle
            while (_finishedMessages.TryDequeue(out IMessage _))
            {
            }
        }

        private async Task MessagePublishingLoop(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                // At most one message is dispatched per frame, so a backlog of three messages
                // takes three frames to clear.
                if (_messageInbox.TryDequeue(out var message))
                {
                    RaiseNetworkMessageEvent(message);
                    // After dispatch the message moves to the finished queue. It is dropped by the
                    // next receive callback or on disconnect.
                    _finishedMessages.Enqueue(message);
                }

                try
                {
                    // A cancellation during the frame wait is swallowed, and the while condition
                    // then ends the loop.
                    await UniTask.NextFrame(cancellationToken);
                }
                catch (OperationCanceledException)
                {
                }
            }
        }

        /// <summary>
        ///     Register your delegate wanting to be notified when a specific message type is received through Darkrift.
        /// </summary>
        /// <param name="listener"></param>
        /// <typeparam name="TNetworkMessage"></typeparam>
        public void AddListener<TNetworkMessage>(MessageListenerDelegate<TNetworkMessage> listener)
            where TNetworkMessage : IMessage
        {
            NonGenericDelegate darkRiftDelegate;
            // Each external listener is wrapped only once. Adding the same listener again reuses
            // its wrapper and combines it into the multicast a second time.
            if (!_externalToWrappedDelegates.ContainsKey(listener))
            {
                // The wrapper casts the untyped message back to TNetworkMessage before calling the
                // typed listener.
                NonGenericDelegate wrappedDelegate = (messagingProvider, message) =>
                {
                    listener((TNetworkMessage)message);
                };
                _externalToWrappedDelegates[listener] = wrappedDelegate;
            }

            darkRiftDelegate = _externalToWrappedDelegates[listener];

            // The new delegate is combined with any existing one for this type, so several
            // listeners on one type are called in order of addition.
            if (_triggerDelegates.TryGetValue(typeof(TNetworkMessage), out NonGenericDelegate _))
            {
                _triggerDelegates[typeof(TNetworkMessage)] += darkRiftDelegate;
            }
            else
            {
                _triggerDelegates[typeof(TNetworkMessage)] = darkRiftDelegate;
            }
        }

        public void RemoveListener<TNetworkMessage>(MessageListenerDelegate<TNetworkMessage> listener)
            where TNetworkMessage : IMessage
        {
            if (_externalToWrappedDelegates.TryGetValue(listener, out NonGenericDelegate darkRiftDelegate))
            {
                if (_triggerDelegates.TryGetValue(typeof(TNetworkMessage), out NonGenericDelegate triggerDelegate))
                {
                    // Removes one occurrence of the wrapper. If nothing is left, the type key is
                    // removed, so dispatch finds no entry.
                    triggerDelegate -= darkRiftDelegate;
                    if (triggerDelegate == null)
                        _triggerDelegates.Remove(typeof(TNetworkMessage));
                    else
                        _triggerDelegates[typeof(TNetworkMessage)] = triggerDelegate;
                }

                // Once the listener is unsubscribed, its wrapper mapping is dropped too.
                _externalToWrappedDelegates.Remove(listener);
            }
        }

        private void RaiseNetworkMessageEvent<TNetworkMessage>(TNetworkMessage networkMessage)
            where TNetworkMessage : IMessage
        {
            if (networkMessage == null) throw new ArgumentNullException(nameof(networkMessage));
            Type messageType = networkMessage.GetType();

            // If there are no subscribers for this event, we can just bail out now.
            if (_triggerDelegates.TryGetValue(networkMessage.GetType(), out NonGenericDelegate eventDelegate))
            {
                // The lookup uses the exact runtime type, so only listeners added for that
                // concrete type run. An exception from one listener stops the remaining ones and
                // escapes this call.
                eventDelegate(this, networkMessage);
            }
        }

        /// <summary>
        /// Returned by SendRequestForResponse when the reliable send reports failure. It carries an
        /// empty message and a null inner value.
        /// </summary>
        public class RequestTransmissionError : ClientError
        {
            public override ErrorCode Code => ErrorCode.DarkRift_SendMessageFailed;

            public RequestTransmissionError() : base("", null)
            {
            }
        }

        public class ResponseTimeoutError : ClientError
        {
            /// <summary>
            /// Covers both a timeout and a cancellation from the caller's token.
            /// </summary>
            public override ErrorCode Code => ErrorCode.DarkRift_ResponseTimeout;

            public ResponseTimeoutError() : base("", null)
            {
            }
        }

        /// <summary>
        /// The typed listener form that callers pass to AddListener and RemoveListener.
        /// </summary>
        public delegate void MessageListenerDelegate<TPayload>(TPayload payload) where TPayload : IMessage;

        /// <summary>
        /// The untyped form stored per message type. It receives this provider and the decoded
        /// message.
        /// </summary>
        public delegate void NonGenericDelegate(DarkRiftMessagingProvider messagingProvider, IMessage message);
    }
}
