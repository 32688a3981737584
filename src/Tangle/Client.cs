/*
 * Declares the client-facing contracts: the connection state and environment enums, the client and
 * client-service interfaces, an authorization monitor, numeric error codes and the bit alert
 * provider. IClient.Connect returns one of several outcomes as a OneOf union instead of throwing
 * for the already-busy states. IClientService takes the same ClientContext but returns a
 * ServiceConnectionResult and disconnects with a service-level reason. Several error code names
 * are aliases that share another name's value.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using OneOf;
using OneOf.Types;

namespace Tangle
{
    /// <summary>
    /// A Connect call made while the client is Connected, Connecting or Disconnecting gets back the
    /// matching Already result.
    /// </summary>
    public enum ClientConnectionState
    {
        Disconnected, 
        Connecting, 
        Connected, 
        Disconnecting,
    }

    public enum EnvironmentType
    {
        Production,
        Development,
        Local,
        Stage,
        /// <summary>
        /// Staging has the same value as Stage, so the two compare equal and parse to the same
        /// value.
        /// </summary>
        Staging = Stage,
    }

    public interface IClient
    {
        ClientContext Context { get; }
        ClientConnectionState ConnectionState { get; }
        ISession Session { get; }

        event Action Connected;
        event Action<ClientDisconnectReason> Disconnected;
        event Action<ServiceConnectionErrorWithContext> ConnectionFailed;

        /// <summary>
        /// Attempts to connect to a Tangle instance.
        /// Returns Success once connected, AlreadyConnected, AlreadyConnecting or AlreadyDisconnecting when the client is in that state,
        /// or a ServiceConnectionErrorWithContext when the connection failed.
        /// </summary>
        Task<OneOf<Success, AlreadyConnected, AlreadyConnecting, AlreadyDisconnecting, ServiceConnectionErrorWithContext>> Connect(ClientContext context, CancellationToken cancellationToken);
        /// <summary>
        /// Disconnects this client for the given reason.
        /// </summary>
        Task Disconnect(ClientDisconnectReason reason);
    }

    /// <summary>
    /// Unlike IClient, the result here is a ServiceConnectionResult and the disconnect reason is
    /// ServiceDisconnectReason.
    /// </summary>
    public interface IClientService : IService
    {
        ClientContext Context { get; }

        Task<ServiceConnectionResult> Connect(ClientContext context, CancellationToken cancellationToken);
        Task Disconnect(ServiceDisconnectReason reason);
    }

    /// <summary>
    /// Allows Any class to detect when authorization token with the backend is invalid.
    /// </summary>
    public interface IAuthorizationMonitor
    {
        event Action<IAuthorizationMonitor> AuthorizationInvalid;
    }

    /// <summary>
    /// Codes are grouped by region into separate hexadecimal ranges. Aliased names share a value,
    /// so they are indistinguishable at runtime, and a switch statement cannot have case labels for
    /// both an alias and its target.
    /// </summary>
    public enum ErrorCode
    {
        NOT_AUTHORIZED = 0x2007,

        #region RealtimeProvider Errors (0x50000)
        RealtimeProvider_DuplicateUniqueId = 0x050000,
        RealtimeProvider_DuplicateLocalModel = 0x050001,
        RealtimeProvider_MissingId = 0x050002,
        RealtimeProvider_FailedToConnect = 0x050003,
        RealtimeProvider_FailedToInsertData = 0x050004,
        RealtimeProvider_CodeCalledWhileDisconnected = 0x050005,
        RealtimeProvider_LostConnection = 0x050006,
        RealtimeProvider_FailedToRemoveData = 0x050007,
        /// <summary>
        /// Both aliases equal their RealtimeProvider targets, so logging one of these values may
        /// print either name.
        /// </summary>
        DUPLICATE_SESSION_ID = RealtimeProvider_DuplicateUniqueId,
        FAILED_TO_CONNECT = RealtimeProvider_FailedToConnect,
        #endregion RealtimeProvider Errors


        #region Video Provider Errors (0x051000)
        AV_ConnectFailed = 0x051000,
        AV_VideoFailedToStart = 0x051001,
        AV_NullDeviceID = 0x051002,
        AV_FailedToRetrieveSecurityToken = 0x051003,
        AV_VideoPublishStateChangeFailed = 0x051004,
        AV_AudioPublishStateChangeFailed = 0x051005,
        AV_StartScreenshareFailed = 0x051006,
        AV_FailedToEnableEncryption = 0x051007,
        #endregion Video Provider Errors (0x51000)

        #region Panel (0x52000)
        UserPanel_AlreadyInitialized = 0x052000,
        UserPanel_MissingPrerequisite = 0x052001,
        #endregion Panel

        #region Client Errors (0x53000)
        Client_VersionInvalid = 0x053000,
        Client_NoMemberships = 0x053001,
        Client_SpriteCreationError = 0x053002,
        Client_NoInternetConnection = 0x053003,
        /// <summary>
        /// Four legacy names map onto two Client codes; for example, VERSION_CHECK_FAILED and
        /// GAME_VERSION_TOO_OLD both equal Client_VersionInvalid.
        /// </summary>
        NO_SERVER_ACCESS = Client_NoMemberships,
        JOIN_WITH_NO_AVAILABLE_ASSETS = Client_NoMemberships,
        GAME_VERSION_TOO_OLD = Client_VersionInvalid,
        VERSION_CHECK_FAILED = Client_VersionInvalid,
        Client_SpriteCreationFailed = Client_SpriteCreationError,
        ConnectToBackendFailed = Client_NoInternetConnection,
        #endregion Client Errors

        /// <summary>
        /// Exception, Missing and UnhandledError are all equal to Unknown.
        /// </summary>
        Unknown = 0x054000,
        Exception = Unknown,
        Missing = Unknown,
        UnhandledError = Unknown,

        #region DarkRift Messaging Client Errors (0x55000)
        DarkRift_ConnectionError = 0x055001,
        DarkRift_SendMessageFailed = 0x055002,
        DarkRift_ResponseTimeout = 0x055003,
        #endregion DarkRift Messaging Client Errors

        #region Entity System Errors (0x56000)
        EntitySystem_EntityNotFound = 0x056004,
        #endregion Entity System Errors
    }


    /// <summary>
    /// Provides the immediate services to alert this client of any new bit alert messages and to view bit alert messages.
    /// </summary>
    public interface IBitAlertProvider
    {
        #region Event

        /// <summary>
        /// BitAlertReceived is raised for incoming messages and BitAlertTransmitted for outgoing
        /// ones, with the provider passed as sender.
        /// </summary>
        event Action<IBitAlertProvider, BitAlertMessage> BitAlertReceived;

        event Action<IBitAlertProvider, BitAlertMessage> BitAlertTransmitted;
        void ReceiveMessage(BitAlertMessage message);
        /// <summary>
        /// The outcome comes back as a Success or NotConnected union value for the caller to match
        /// on.
        /// </summary>
        OneOf<Success, NotConnected> TransmitBitAlert(BitAlertMessage bitAlert);
        #endregion Events
        
    }
}
