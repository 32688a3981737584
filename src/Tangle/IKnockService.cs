/*
 * Declares a service for knocking on rooms. KnockOnRoom starts a request process, and the pending
 * request and response processes are exposed along with an event for when each kind begins.
 * Separate timeout durations are published for requests and for responses.
 */
using System.Threading;
using JalroLix.AbsurdServer;
using Newtonsoft.Json.Linq;
using OneOf;
using OneOf.Types;
using TangleDarkRiftCommon;

using TimestampString = System.String;
using RequestTimestampString = System.String;

namespace Tangle
{
    public interface IKnockService
    {
        #region Property
        System.TimeSpan RequestTimeoutDuration { get; }
        System.TimeSpan ResponseTimeoutDuration { get; }
        System.Collections.Generic.IEnumerable<KnockRequestProcess> PendingKnockRequestProcesses { get; }
        System.Collections.Generic.IEnumerable<KnockResponseProcess> PendingKnockResponseProcesses { get; }
        
        #endregion
        
        #region Events

        public event System.Action<IKnockService, KnockRequestProcess> KnockRequestProcessBegan;
        public event System.Action<IKnockService, KnockResponseProcess> KnockResponseProcessBegan;

        #endregion 
        
        #region Functions
        /// <summary>
        /// The returned process is the caller's handle to the knock, and the token lets the caller
        /// cancel it.
        /// </summary>
        KnockRequestProcess KnockOnRoom(uint roomId, CancellationToken cancellationToken);
        #endregion
    } 
}
