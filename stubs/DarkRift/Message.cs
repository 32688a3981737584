// Stand-in for DarkRift 2's messages (namespace DarkRift): a tag and a payload written and read in
// DarkRift's format (big-endian lengths). Writers, messages and readers are IDisposable as in the
// package, where they are pooled; here there is nothing to release.
using System;
using System.Buffers.Binary;
using System.IO;

namespace DarkRift
{
    public enum SendMode { Unreliable, Reliable }

    public sealed class DarkRiftWriter : IDisposable
    {
        readonly MemoryStream _buffer = new MemoryStream();

        DarkRiftWriter() { }

        public static DarkRiftWriter Create() => new DarkRiftWriter();

        // A byte array goes in as its length followed by its bytes.
        public void Write(byte[] value)
        {
            Span<byte> length = stackalloc byte[4];
            BinaryPrimitives.WriteInt32BigEndian(length, value.Length);
            _buffer.Write(length);
            _buffer.Write(value, 0, value.Length);
        }

        internal byte[] ToArray() => _buffer.ToArray();

        public void Dispose() { }
    }

    public sealed class DarkRiftReader : IDisposable
    {
        readonly byte[] _data;
        int _position;

        internal DarkRiftReader(byte[] data) => _data = data;

        public byte[] ReadBytes()
        {
            if (_data.Length - _position < 4) throw new EndOfStreamException("Failed to read as the reader does not have enough data remaining.");
            int length = BinaryPrimitives.ReadInt32BigEndian(_data.AsSpan(_position));
            if (length < 0 || _data.Length - _position - 4 < length) throw new EndOfStreamException("Failed to read as the reader does not have enough data remaining.");
            var bytes = _data.AsSpan(_position + 4, length).ToArray();
            _position += 4 + length;
            return bytes;
        }

        public void Dispose() { }
    }

    public sealed class Message : IDisposable
    {
        readonly byte[] _data;

        Message(ushort tag, byte[] data) { Tag = tag; _data = data; }

        public ushort Tag { get; }

        public static Message Create(ushort tag, DarkRiftWriter writer) => new Message(tag, writer.ToArray());

        public DarkRiftReader GetReader() => new DarkRiftReader(_data);

        // Each receiver gets its own instance over the same (never modified) bytes.
        internal Message Clone() => new Message(Tag, _data);

        public void Dispose() { }
    }
}
