/*
 * Declares two enums: which network backend a connection uses, and the phases a session connection
 * passes through.
 */
using Newtonsoft.Json.Linq;
using Tangle.Messaging;
using Tangle.PersistentData;

namespace Tangle
{
    public enum NetworkFlavour
    {
        Normcore,
        DarkRift,
        /// <summary>
        /// Server has the same value as Normcore, so the two compare equal.
        /// </summary>
        Server = Normcore,
    }

    public enum SessionConnectionState
    {
        Disconnected,
        Connecting,
        Connected,
        Disconnecting,
    }
}
