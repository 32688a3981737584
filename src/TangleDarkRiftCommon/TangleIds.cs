using System;

namespace TangleDarkRiftCommon
{
    /// <summary>
    /// A backend user id as the realtime layer keys it. A uint converts to it implicitly, so it
    /// compares with a plain user id; back to uint takes a cast.
    /// </summary>
    public readonly struct TangleUserId : IEquatable<TangleUserId>
    {
        private readonly uint _value;

        public TangleUserId(uint value)
        {
            _value = value;
        }

        public static implicit operator TangleUserId(uint value) => new TangleUserId(value);
        public static explicit operator uint(TangleUserId id) => id._value;

        public static bool operator ==(TangleUserId a, TangleUserId b) => a._value == b._value;
        public static bool operator !=(TangleUserId a, TangleUserId b) => a._value != b._value;

        public bool Equals(TangleUserId other) => _value == other._value;
        public override bool Equals(object obj) => obj is TangleUserId other && Equals(other);
        public override int GetHashCode() => _value.GetHashCode();
        public override string ToString() => _value.ToString();
    }

    /// <summary>
    /// One client session of a user, as the matchmaker assigns it at log-in (a user may have more
    /// than one).
    /// </summary>
    public readonly struct TangleSessionId : IEquatable<TangleSessionId>
    {
        private readonly string _value;

        public TangleSessionId(string value)
        {
            _value = value;
        }

        public static explicit operator TangleSessionId(string value) => new TangleSessionId(value);

        public bool Equals(TangleSessionId other) => _value == other._value;
        public override bool Equals(object obj) => obj is TangleSessionId other && Equals(other);
        public override int GetHashCode() => _value?.GetHashCode() ?? 0;
        public override string ToString() => _value;
    }
}
