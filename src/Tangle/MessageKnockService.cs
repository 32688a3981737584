/*
 * Carries out knocking over realtime messages. An outgoing knock is broadcast as a KnockRequest
 * message and tracked as a KnockRequestProcess. An incoming KnockRequest for a room the local user
 * is in becomes a KnockResponseProcess. An incoming KnockResponse is matched by request ID and
 * knocker ID to a pending process of either kind. PrepareInternal subscribes to the message
 * provider and DisconnectInternal unsubscribes. Both pending sets are locked on themselves,
 * because task continuations add and remove entries from other threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using OneOf.Types;
using Tangle.Messaging;

namespace Tangle
{
    public class MessageKnockService : AbstractKnockService
    {
        public override TimeSpan RequestTimeoutDuration => _configuration.RequestTimeoutDuration;
        public override TimeSpan ResponseTimeoutDuration => _configuration.ResponseTimeoutDuration;

        public override IEnumerable<KnockRequestProcess> PendingKnockRequestProcesses => _pendingKnockRequestProcesses;
        public override IEnumerable<KnockResponseProcess> PendingKnockResponseProcesses => _pendingKnockResponseProcesses;

        private readonly HashSet<KnockRequestProcess> _pendingKnockRequestProcesses = new HashSet<KnockRequestProcess>();
        private readonly HashSet<KnockResponseProcess> _pendingKnockResponseProcesses = new HashSet<KnockResponseProcess>();
        private readonly IMessageProvider _messageProvider;
        private readonly IUserPanelStateProvider _userPanelStateProvider;
        private readonly KnockServiceConfiguration _configuration;
        /// <summary>
        /// Per-instance counter, so request IDs are unique only for this client; the knocker's user
        /// ID is needed alongside it to identify a knock. Post-increment gives the first knock ID 0
        /// and the next 1.
        /// </summary>
        private uint _nextAvailableKnockRequestId = 0;

        public MessageKnockService(
            IMessageProvider messageProvider,
            IUserPanelStateProvider userPanelStateProvider,
            ITangleLogger logger,
            KnockServiceConfiguration configuration) : base(logger)
        {
            _messageProvider = messageProvider;
            _userPanelStateProvider = userPanelStateProvider;
            _configuration = configuration ?? throw new ArgumentException("Must provide a KnockServiceConfiguration");
        }
        
        protected override Task<ServiceConnectionResult> PrepareInternal(SessionContext sessionContext, CancellationToken cancellationToken)
        {
            // Incoming knocks and responses are handled only after this subscription;
            // DisconnectInternal removes the same handler.
            _messageProvider.MessageReceived += HandleMessageReceived;
            return Task.FromResult<ServiceConnectionResult>(new Success());
        }

        protected override Task DisconnectInternal(ServiceDisconnectReason reason)
        {
            KnockRequestProcess[] pendingRequestsOnDisconnect;
            // Works on a snapshot because CancelKnockRequest completes the task, and its
            // continuation removes the process from this set under the same lock. Iterating the
            // live set could then fail with a modified collection.
            lock (_pendingKnockRequestProcesses) pendingRequestsOnDisconnect = _pendingKnockRequestProcesses.ToArray();
            foreach (var pendingKnockRequestOnDisconnect in pendingRequestsOnDisconnect)
            {
                if (pendingKnockRequestOnDisconnect == null)
                {
                    _logger.Warning("Pending knock request is null during DisconnectInternal. Not a showstopper but potentially should not be happening.");
                    continue;
                }
                pendingKnockRequestOnDisconnect.CancelKnockRequest();
            }
            // Only outgoing requests are cleared here. Incoming-knock processes stay in their set
            // until their own tasks complete.
            lock (_pendingKnockRequestProcesses) _pendingKnockRequestProcesses.Clear();
            
            _messageProvider.MessageReceived -= HandleMessageReceived;
            return Task.CompletedTask;
        }

        public override KnockRequestProcess KnockOnRoom(uint roomId, CancellationToken cancellationToken)
        {
            // Post-increment: the request takes the current counter value, and the next knock gets
            // one more.
            KnockRequest knockRequestToSend = new KnockRequest(_nextAvailableKnockRequestId++, Context.User.userId, roomId);
            var knockRequestProcess = new KnockRequestProcess(knockRequestToSend, _configuration.RequestTimeoutDuration,
                LifecycleCancellationTokenSource.Token);
            // The caller's own token cancels the knock as well. Once the process has finished,
            // CancelKnockRequest is a no-op.
            cancellationToken.Register(knockRequestProcess.CancelKnockRequest);
            lock (_pendingKnockRequestProcesses) _pendingKnockRequestProcesses.Add(knockRequestProcess);
            // Removes the process whenever its task ends, by response, timeout or cancellation.
            // HandleKnockResponse may already have removed it, and removing an absent item from a
            // HashSet is harmless.
            knockRequestProcess.KnockTask.ContinueWith(_ => { lock (_pendingKnockRequestProcesses) _pendingKnockRequestProcesses.Remove(knockRequestProcess); });

            var jsonMessage = JsonConvert.SerializeObject(knockRequestToSend);
            _messageProvider.SendMessageToEveryoneElse(RealtimeMessageType.KnockRequest, jsonMessage);

            // The event goes out after the broadcast, with the process already registered, so a
            // listener can await KnockTask right away.
            SendKnockRequestEvent(knockRequestProcess);

            return knockRequestProcess;
        }

        /// <summary>
        /// Message types other than knock requests and responses are ignored. Only malformed JSON
        /// and null payloads are caught. Other exceptions from deserialization propagate to
        /// whatever raised MessageReceived.
        /// </summary>
        private void HandleMessageReceived(RealtimeMessage message)
        {
            switch (message.payloadType)
            {
                case RealtimeMessageType.KnockRequest:
                    KnockRequest knockRequest;
                    try {
                        knockRequest = JsonConvert.DeserializeObject<KnockRequest>(message.payload);
                    } catch (JsonReaderException e) {
                        _logger.Error("Malformed KnockRequest: " + e);
                        return;
                    } catch (ArgumentNullException e) {
                        _logger.Error("KnockRequest received but payload Json is null:" + e);
                        return;
                    }
                    HandleKnockRequest(knockRequest);
                    break;
                case RealtimeMessageType.KnockResponse:
                    KnockResponse knockResponse;
                    try {
                        knockResponse = JsonConvert.DeserializeObject<KnockResponse>(message.payload);
                    } catch (JsonReaderException e) {
                        _logger.Error("Malformed KnockResponse: " + e);
                        return;
                    } catch (ArgumentNullException e) {
                        _logger.Error("KnockResponse received but payload Json is null:" + e);
                        return;
                    }
                    HandleKnockResponse(knockResponse);
                    break;
            }
        }

        private void HandleKnockRequest(KnockRequest knockRequest)
        {
            // Knocks on rooms the local user is not in are dropped, so only room members create
            // response processes and can answer.
            if (!RoomOperations.IsLocalUserInRoom(knockRequest.roomId, _userPanelStateProvider))
                return;
            
            var knockResponseProcess = new KnockResponseProcess(
                Context.User.userId,
                _configuration.ResponseTimeoutDuration,
                knockRequest,
                _messageProvider,
                LifecycleCancellationTokenSource.Token);
            lock (_pendingKnockResponseProcesses) _pendingKnockResponseProcesses.Add(knockResponseProcess);
            
            // Clean up KnockResponseProcess and remove from HashSet
            knockResponseProcess.KnockResponseTask.ContinueWith(knockResponseTask =>
            {
                lock (_pendingKnockResponseProcesses)
                {
                    _pendingKnockResponseProcesses.Remove(knockResponseProcess);
                    knockResponseProcess.Dispose();
                }
            }, TaskContinuationOptions.RunContinuationsAsynchronously);

            SendKnockResponseEvent(knockResponseProcess);
        }

        /// <summary>
        /// Outgoing requests are checked first, so a response to one of this client's own knocks
        /// resolves it. Only otherwise is it treated as another member's answer to a remote knock.
        /// Responses matching neither are dropped.
        /// </summary>
        private void HandleKnockResponse(KnockResponse knockResponse)
        {
            // Figure out which KnockRequestProcess or KnockResponseProcess the KnockResponse belongs to
            KnockRequestProcess knockRequestProcess;
            try {
                // SingleOrDefault throws InvalidOperationException when more than one process
                // matches. The catch rethrows it unchanged, so duplicates propagate to the message
                // handler's caller.
                lock (_pendingKnockRequestProcesses)
                    knockRequestProcess = _pendingKnockRequestProcesses.SingleOrDefault(process =>
                        process.KnockRequest.knockRequestId == knockResponse.knockRequestId &&
                        process.KnockRequest.knockingUserId == knockResponse.knockingUserId);
            } catch (InvalidOperationException) {
                throw;
            }

            if (knockRequestProcess != null)
            {
                // Set KnockRequestProcess
                lock (_pendingKnockRequestProcesses) _pendingKnockRequestProcesses.Remove(knockRequestProcess);
                knockRequestProcess.SetResult(knockResponse);
                return;
            }
            
            KnockResponseProcess knockResponseProcess;
            lock (_pendingKnockResponseProcesses)
            {
                try {
                    // Skips finished processes and responses sent by the local user. Without the
                    // responder check, this client's own broadcast answer, if delivered back,
                    // would be applied as if someone else had answered.
                    knockResponseProcess = _pendingKnockResponseProcesses.SingleOrDefault(process => 
                        process.RemoteKnockRequest.knockingUserId == knockResponse.knockingUserId && 
                        process.RemoteKnockRequest.knockRequestId == knockResponse.knockRequestId &&
                        !process.KnockResponseTask.IsCompleted &&
                        knockResponse.respondingUserId != Context.User.userId);
                } catch (InvalidOperationException) {
                    throw;
                }

                if (knockResponseProcess != null)
                {
                    // Ended processes are skipped above: they are disposed before their
                    // continuation removes them from the set.
                    knockResponseProcess.SetOtherUserResponded(knockResponse);
                    return;
                }
            }
        }
    }
}
