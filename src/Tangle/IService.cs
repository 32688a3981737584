using OneOf;
using OneOf.Types;
using System;

namespace Tangle
{
    /// <summary>
    /// A named network service that has a connection as some point which can also be disconnected.
    /// </summary>
    public interface IService
    {
        /// <summary>
        /// IsConnected and IsConnecting are separate flags, so "not connected" may still mean a
        /// connection is in progress.
        /// </summary>
        bool IsConnected { get; }
        bool IsConnecting { get; }

        /// <summary>
        /// Both events pass the service, so a single handler can serve several services.
        /// </summary>
        event Action<Service> ServiceConnected;
        event Action<Service, ServiceDisconnectReason> ServiceDisconnected;
    }
}
