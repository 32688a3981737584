// Stand-in for the matchmaker server's side of the client's cursor protocol (the real matchmaker is a
// separate server program): the DarkRift tags and protobuf field numbers of each message, which must
// stay equal to the client's (TangleDarkRiftCommon.NetworkMessageTag and
// src/Tangle/ProtocolBuffers/*.proto), and the protobuf wire format read and written with
// Google.Protobuf's coded streams, since the stand-ins cannot see the client's generated message
// classes.
using System.Collections.Generic;
using System.IO;
using Google.Protobuf;

namespace DarkRift.Matchmaker
{
    static class Protocol
    {
        public enum Tag : ushort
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

        // Field numbers, one class per message.
        public static class LogInRequest { public const int AuthToken = 1, UniqueIdentifier = 2, RequestId = 3; }
        public static class LogInResponse { public const int AssignedSessionId = 1, RequestId = 2; }
        public static class ClientCursorData { public const int TangleUserId = 1, TangleSessionId = 2, CursorX = 3, CursorY = 4, IsCursorVisible = 5; }
        public static class CursorProviderConnectRequest { public const int TangleUserId = 1, RequestId = 2; }
        // CursorStates is a map: each entry is a message with the key as field 1 and the value as field 2.
        public static class CursorProviderConnectResponse { public const int CursorStates = 1, RequestId = 2, MapKey = 1, MapValue = 2; }
        public static class CursorStateChangeRequest { public const int IsCursorVisible = 1, CursorX = 2, CursorY = 3, RequestId = 4; }
        public static class CursorStateChangeResponse { public const int RequestId = 1; }
        public static class CursorStateChangeUpdate { public const int TangleSessionId = 1, CursorX = 2, CursorY = 3; }
        public static class CursorStateChangeAlert { public const int CursorData = 1; }
        public static class ClientLoggedInAlert { public const int TangleUserId = 1, SessionId = 2; }
        public static class ClientDisconnectedAlert { public const int TangleUserId = 1; }
    }

    // One message's fields by number. Length-delimited fields are read as strings: the messages the
    // server receives carry no nested messages.
    sealed class ProtoFields
    {
        readonly Dictionary<int, object> _values = new Dictionary<int, object>();

        public ProtoFields(byte[] bytes)
        {
            var input = new CodedInputStream(bytes);
            for (uint tag; (tag = input.ReadTag()) != 0;)
            {
                var field = WireFormat.GetTagFieldNumber(tag);
                switch (WireFormat.GetTagWireType(tag))
                {
                    case WireFormat.WireType.Varint: _values[field] = input.ReadUInt64(); break;
                    case WireFormat.WireType.Fixed32: _values[field] = input.ReadFloat(); break;
                    case WireFormat.WireType.LengthDelimited: _values[field] = input.ReadString(); break;
                    default: input.SkipLastField(); break;
                }
            }
        }

        // Absent fields read as protobuf's defaults.
        public uint Uint(int field) => _values.TryGetValue(field, out var value) ? (uint)(ulong)value : 0;
        public bool Bool(int field) => Uint(field) != 0;
        public float Float(int field) => _values.TryGetValue(field, out var value) ? (float)value : 0;
        public string String(int field) => _values.TryGetValue(field, out var value) ? (string)value : "";
    }

    sealed class ProtoWriter
    {
        readonly MemoryStream _buffer = new MemoryStream();
        readonly CodedOutputStream _output;

        public ProtoWriter() => _output = new CodedOutputStream(_buffer, true);

        public ProtoWriter Uint(int field, uint value) { _output.WriteTag(field, WireFormat.WireType.Varint); _output.WriteUInt32(value); return this; }
        public ProtoWriter Bool(int field, bool value) { _output.WriteTag(field, WireFormat.WireType.Varint); _output.WriteBool(value); return this; }
        public ProtoWriter Float(int field, float value) { _output.WriteTag(field, WireFormat.WireType.Fixed32); _output.WriteFloat(value); return this; }
        public ProtoWriter String(int field, string value) { _output.WriteTag(field, WireFormat.WireType.LengthDelimited); _output.WriteString(value ?? ""); return this; }
        public ProtoWriter Message(int field, ProtoWriter value) { _output.WriteTag(field, WireFormat.WireType.LengthDelimited); _output.WriteBytes(ByteString.CopyFrom(value.ToArray())); return this; }

        public byte[] ToArray()
        {
            _output.Flush();
            return _buffer.ToArray();
        }
    }
}
