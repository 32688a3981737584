/*
 * Result and reason unions for realtime model operations and for the session service, built on
 * OneOfBase. Each union lists every outcome an operation can report. Implicit conversions from
 * each case let producers return a plain value such as new Success() or a DuplicateIdError, while
 * Match makes callers handle every case. InvalidAuthorization carries the monitor that reported
 * the failure.
 */
using OneOf;
using OneOf.Types;


namespace Tangle
{
    #region AddModel
    public class AddModelResult : OneOfBase<Success,
        NotConnected,
        DuplicateIdError,
        DuplicateLocalModelError,
        InsertionFailureError>
    {
        /// <summary>
        /// Private, so the implicit conversions are the only way to build an AddModelResult; an
        /// arbitrary OneOf value cannot be wrapped.
        /// </summary>
        private AddModelResult(
            OneOf<Success, NotConnected, DuplicateIdError, DuplicateLocalModelError, InsertionFailureError> input)
            : base(input) { }

        /// <summary>
        /// Model operations report the NotConnected case, unlike SessionConnectionResult, which
        /// uses ClientNotConnected.
        /// </summary>
        public static implicit operator AddModelResult(Success value) => new AddModelResult(value);
        public static implicit operator AddModelResult(NotConnected value) => new AddModelResult(value);
        public static implicit operator AddModelResult(DuplicateIdError value) => new AddModelResult(value);
        public static implicit operator AddModelResult(DuplicateLocalModelError value) => new AddModelResult(value);
        public static implicit operator AddModelResult(InsertionFailureError value) => new AddModelResult(value);
    }
    #endregion
    //--------------------
    #region RemoveModel
    public class RemoveModelResult : OneOfBase<Success,
        NotFound,
        NotConnected,
        RemovalFailureError>
    {
        /// <summary>
        /// Private for the same reason. Removal adds a NotFound case and has no duplicate cases.
        /// </summary>
        private RemoveModelResult(
            OneOf<Success, NotFound, NotConnected, RemovalFailureError> input)
            : base(input) { }

        public static implicit operator RemoveModelResult(Success value) => new RemoveModelResult(value);
        public static implicit operator RemoveModelResult(NotFound value) => new RemoveModelResult(value);
        public static implicit operator RemoveModelResult(NotConnected value) => new RemoveModelResult(value);
        public static implicit operator RemoveModelResult(RemovalFailureError value) => new RemoveModelResult(value);
    }
    #endregion
    //--------------------
    #region Session Service
    #region ConnectResult
    public class SessionConnectionResult : OneOfBase<Success, ClientNotConnected, ServiceConnectionErrorWithContext>
    {
        /// <summary>
        /// Protected rather than private, so a derived result type can still reach this
        /// constructor.
        /// </summary>
        protected SessionConnectionResult(OneOf<Success, ClientNotConnected, ServiceConnectionErrorWithContext> input)
            : base(input) { }

        public static implicit operator SessionConnectionResult(Success value) => new SessionConnectionResult(value);
        public static implicit operator SessionConnectionResult(ClientNotConnected value) =>
            new SessionConnectionResult(value);

        /// <summary>
        /// A failure carries the service that failed together with its ServiceConnectionError.
        /// </summary>
        public static implicit operator SessionConnectionResult(ServiceConnectionErrorWithContext value) =>
            new SessionConnectionResult(value);
    }
    #endregion
    //--------------------
    #region DisconnectReason
    public class SessionDisconnectReason : OneOfBase<RequestedDisconnect, SessionServiceDisconnect, InvalidAuthorization, ClientDisconnectReason>
    {
        /// <summary>
        /// Public, so a OneOf value can be wrapped directly as well as through the implicit
        /// conversions.
        /// </summary>
        public SessionDisconnectReason(
            OneOf<RequestedDisconnect, SessionServiceDisconnect, InvalidAuthorization, ClientDisconnectReason> input)
            : base(input) { }

        public static implicit operator SessionDisconnectReason(RequestedDisconnect value) =>
            new SessionDisconnectReason(value);
        public static implicit operator SessionDisconnectReason(SessionServiceDisconnect value) =>
            new SessionDisconnectReason(value);
        public static implicit operator SessionDisconnectReason(InvalidAuthorization value) =>
            new SessionDisconnectReason(value);
        /// <summary>
        /// Nesting ClientDisconnectReason lets a whole-client disconnect pass through as a session
        /// reason without being unpacked.
        /// </summary>
        public static implicit operator SessionDisconnectReason(ClientDisconnectReason value) =>
            new SessionDisconnectReason(value);
    }
    #endregion
    #region DisconnectResult
    /// <summary>
    /// A single-case union whose only outcome is Success.
    /// </summary>
    public class SessionDisconnectResult : OneOfBase<Success>
    {
        public SessionDisconnectResult(OneOf<Success> input) : base(input)
        {
        }

        public static implicit operator SessionDisconnectResult(Success value) => new SessionDisconnectResult(value);
    }
    #endregion
    //--------------------
    #region InvalidAuthorization
    public struct InvalidAuthorization
    {
        /// <summary>
        /// Because this is a struct, a default InvalidAuthorization has a null Monitor.
        /// </summary>
        public readonly IAuthorizationMonitor Monitor;
        
        public InvalidAuthorization(IAuthorizationMonitor monitor)
        {
            Monitor = monitor;
        }
    }
    #endregion
    #endregion
}
