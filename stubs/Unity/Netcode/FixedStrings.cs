// Stand-in for Unity.Collections' FixedString32Bytes/128Bytes/512Bytes: a string cut to the type's
// UTF-8 capacity (size - 3 bytes) without splitting a character; value equality; serializable.
using System;
using System.Text;
using Unity.Netcode;

namespace Unity.Collections
{
    internal static class FixedText
    {
        /// <summary>The longest prefix of the text that fits in the given number of UTF-8 bytes.</summary>
        internal static string Fit(string source, int capacity)
        {
            if (string.IsNullOrEmpty(source) || Encoding.UTF8.GetByteCount(source) <= capacity) return source ?? string.Empty;
            int bytes = 0, chars = 0;
            foreach (var rune in source.EnumerateRunes())
            {
                if (bytes + rune.Utf8SequenceLength > capacity) break;
                bytes += rune.Utf8SequenceLength;
                chars += rune.Utf16SequenceLength;
            }
            return source.Substring(0, chars);
        }
    }

    public struct FixedString32Bytes : IEquatable<FixedString32Bytes>, INetworkSerializable
    {
        string _text;

        public FixedString32Bytes(string source) { _text = FixedText.Fit(source, 29); }

        public static implicit operator FixedString32Bytes(string source) => new FixedString32Bytes(source);

        public override string ToString() => _text ?? string.Empty;
        public bool Equals(FixedString32Bytes other) => ToString() == other.ToString();
        public override bool Equals(object obj) => obj is FixedString32Bytes other && Equals(other);
        public override int GetHashCode() => ToString().GetHashCode();
        public static bool operator ==(FixedString32Bytes a, FixedString32Bytes b) => a.Equals(b);
        public static bool operator !=(FixedString32Bytes a, FixedString32Bytes b) => !a.Equals(b);

        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter => serializer.SerializeValue(ref _text);
    }

    public struct FixedString128Bytes : IEquatable<FixedString128Bytes>, INetworkSerializable
    {
        string _text;

        public FixedString128Bytes(string source) { _text = FixedText.Fit(source, 125); }

        public static implicit operator FixedString128Bytes(string source) => new FixedString128Bytes(source);

        public override string ToString() => _text ?? string.Empty;
        public bool Equals(FixedString128Bytes other) => ToString() == other.ToString();
        public override bool Equals(object obj) => obj is FixedString128Bytes other && Equals(other);
        public override int GetHashCode() => ToString().GetHashCode();
        public static bool operator ==(FixedString128Bytes a, FixedString128Bytes b) => a.Equals(b);
        public static bool operator !=(FixedString128Bytes a, FixedString128Bytes b) => !a.Equals(b);

        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter => serializer.SerializeValue(ref _text);
    }

    public struct FixedString512Bytes : IEquatable<FixedString512Bytes>, INetworkSerializable
    {
        string _text;

        public FixedString512Bytes(string source) { _text = FixedText.Fit(source, 509); }

        public static implicit operator FixedString512Bytes(string source) => new FixedString512Bytes(source);

        public override string ToString() => _text ?? string.Empty;
        public bool Equals(FixedString512Bytes other) => ToString() == other.ToString();
        public override bool Equals(object obj) => obj is FixedString512Bytes other && Equals(other);
        public override int GetHashCode() => ToString().GetHashCode();
        public static bool operator ==(FixedString512Bytes a, FixedString512Bytes b) => a.Equals(b);
        public static bool operator !=(FixedString512Bytes a, FixedString512Bytes b) => !a.Equals(b);

        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter => serializer.SerializeValue(ref _text);
    }
}
