/*
 * Default timeouts: 12 seconds for an outgoing knock, 10 seconds for answering an incoming one.
 */
using System;

namespace Tangle
{
    public class KnockServiceConfiguration
    {
        public TimeSpan RequestTimeoutDuration = TimeSpan.FromSeconds(12);
        public TimeSpan ResponseTimeoutDuration = TimeSpan.FromSeconds(10);
    }
}
