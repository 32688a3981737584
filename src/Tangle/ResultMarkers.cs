namespace Tangle
{
    // Value-less outcomes carried in the OneOf results of connections, lookups and loads.
    public struct NotConnected { }
    public struct RequestedDisconnect { }
    public struct Cancelled { }
    public struct AlreadyConnected { }
    public struct AlreadyConnecting { }
    public struct AlreadyDisconnecting { }
    public struct NotReady { }
    public struct Disposed { }
    public struct UrlIsNotUri { }
    public struct NoMembership { }
    public struct NotOwnerOrAdmin { }
    public struct InternetUnreachable { }
    public struct ConnectionFailed { }
}
