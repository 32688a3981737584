/*
 * Gives each protobuf message type a fixed ushort tag and looks it up in both directions. A tag
 * yields a factory for an empty message of that type, and a message type yields its tag. The
 * reverse table is built once from the forward one when the class is first used, so a new message
 * needs only an enum value and one constructor entry. A response is matched to its request through
 * a RequestId field, which is read from the message descriptor rather than through a typed
 * property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Google.Protobuf;
using Tangle.ProtocolBuffers.Cursor;
using Tangle.ProtocolBuffers.LogIn;
using Tangle.ProtocolBuffers.Server;

namespace TangleDarkRiftCommon
{
    /// <summary>
    /// The DarkRift tag of each protocol message. The stand-in matchmaker
    /// (stubs/DarkRift/Matchmaker/Protocol.cs) mirrors these values.
    /// </summary>
    public enum NetworkMessageTag : ushort
    {
        LogInRequest = 1,
        LogInResponse = 2,
        CursorProviderConnectRequest = 3,
        CursorProviderConnectResponse = 4,
        CursorStateChangeRequest = 5,
        CursorStateChangeResponse = 6,
        CursorStateChangeUpdate = 7,
        CursorStateChangeAlert = 8,
        ClientLoggedInAlert = 9,
        ClientDisconnectedAlert = 10,
    }

    /// <summary>
    /// Which message type goes with which tag, both ways, and the request id that pairs a response
    /// with its request.
    /// </summary>
    public static class NetworkMessageMaps
    {
        public delegate IMessage IMessageConstructor();

        /// <summary>
        /// Every tag the maps know comes from this table. A tag missing here is rejected by
        /// GetConstructorForTag, and its type gets no entry in TagsByType.
        /// </summary>
        private static readonly Dictionary<NetworkMessageTag, IMessageConstructor> ConstructorsByTag = new Dictionary<NetworkMessageTag, IMessageConstructor>
        {
            { NetworkMessageTag.LogInRequest, () => new LogInRequest() },
            { NetworkMessageTag.LogInResponse, () => new LogInResponse() },
            { NetworkMessageTag.CursorProviderConnectRequest, () => new CursorProviderConnectRequest() },
            { NetworkMessageTag.CursorProviderConnectResponse, () => new CursorProviderConnectResponse() },
            { NetworkMessageTag.CursorStateChangeRequest, () => new CursorStateChangeRequest() },
            { NetworkMessageTag.CursorStateChangeResponse, () => new CursorStateChangeResponse() },
            { NetworkMessageTag.CursorStateChangeUpdate, () => new CursorStateChangeUpdate() },
            { NetworkMessageTag.CursorStateChangeAlert, () => new CursorStateChangeAlert() },
            { NetworkMessageTag.ClientLoggedInAlert, () => new ClientLoggedInAlert() },
            { NetworkMessageTag.ClientDisconnectedAlert, () => new ClientDisconnectedAlert() },
        };

        /// <summary>
        /// Each constructor is called once and keyed by the runtime type of the message it returns.
        /// For example, new LogInResponse() gives typeof(LogInResponse), which maps to tag 2. If
        /// two tags shared one message type, ToDictionary would throw during static initialization.
        /// </summary>
        private static readonly Dictionary<Type, NetworkMessageTag> TagsByType =
            ConstructorsByTag.ToDictionary(entry => entry.Value().GetType(), entry => entry.Key);

        /// <summary>
        /// Only the exact runtime type matches. A base type or an interface such as IMessage is not
        /// found and raises ArgumentException.
        /// </summary>
        public static NetworkMessageTag GetTagForMessageType(Type messageType)
        {
            if (!TagsByType.TryGetValue(messageType, out var tag))
                throw new ArgumentException($"{messageType} has no network message tag");
            return tag;
        }

        /// <summary>
        /// This returns the factory itself, so each call of it makes a new message instance.
        /// </summary>
        public static IMessageConstructor GetConstructorForTag(NetworkMessageTag tag)
        {
            // A ushort with no enum member, such as 11 cast to the tag, ends up here. The error
            // message shows the numeric value.
            if (!ConstructorsByTag.TryGetValue(tag, out var constructor))
                throw new ArgumentException($"No network message has the tag {(ushort)tag}");
            return constructor;
        }

        /// <summary>
        /// False when the message type has no RequestId field.
        /// </summary>
        public static bool TryGetRequestIdFromMessage(IMessage message, ref uint requestId)
        {
            // The field is found by name in the message's descriptor, so it must be named exactly
            // RequestId. This works the same way across every message class.
            var field = message.Descriptor.FindFieldByName("RequestId");
            // When this returns false, requestId keeps the value the caller passed in.
            if (field == null) return false;
            // The boxed value is unboxed directly to uint, which throws InvalidCastException
            // unless the field holds a uint.
            requestId = (uint)field.Accessor.GetValue(message);
            return true;
        }
    }
}
