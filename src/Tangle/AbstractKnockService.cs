/*
 * Declares the base for knock services. Subclasses supply the request and response timeouts, start
 * a knock on a room through KnockOnRoom, and expose the pending processes. When a subclass begins
 * a process, it calls SendKnockRequestEvent or SendKnockResponseEvent to announce it with this
 * instance as sender.
 */
using System.Collections.Generic;
using System.Threading;

namespace Tangle
{
    public abstract class AbstractKnockService : SessionService, IKnockService
    {
        public event System.Action<IKnockService, KnockRequestProcess> KnockRequestProcessBegan;
        public event System.Action<IKnockService, KnockResponseProcess> KnockResponseProcessBegan;
        public abstract System.TimeSpan RequestTimeoutDuration { get; }
        public abstract System.TimeSpan ResponseTimeoutDuration { get; }

        protected AbstractKnockService(ITangleLogger logger) : base(logger)
        {
        }

        public abstract KnockRequestProcess KnockOnRoom(uint roomId, CancellationToken cancellationToken);

        public abstract IEnumerable<KnockRequestProcess> PendingKnockRequestProcesses { get; }
        public abstract IEnumerable<KnockResponseProcess> PendingKnockResponseProcesses { get; }
        
        protected void SendKnockRequestEvent(KnockRequestProcess process)
        {
            // This uses a plain Invoke, so an exception thrown by a handler propagates back into
            // the subclass that raised the event.
            KnockRequestProcessBegan?.Invoke(this, process);
        }

        protected void SendKnockResponseEvent(KnockResponseProcess process)
        {
            KnockResponseProcessBegan?.Invoke(this, process);
        }
    }
}
