// Stand-in for Unity Netcode's serialization: INetworkSerializable, IReaderWriter and
// BufferSerializer<T>, over a BinaryWriter/BinaryReader. NetCodec writes the built-in types
// (numbers, bool, enums, string, Vector3, Quaternion, arrays) and INetworkSerializable values.
using System;
using System.IO;
using UnityEngine;

namespace Unity.Netcode
{
    public interface INetworkSerializable
    {
        void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter;
    }

    public interface IReaderWriter
    {
        bool IsReader { get; }
        bool IsWriter { get; }
        /// <summary>
        /// Any T is accepted here, and a type NetCodec cannot handle throws NotSupportedException
        /// only at run time, unlike Unity Netcode, whose SerializeValue overloads limit the types
        /// at compile time.
        /// </summary>
        void SerializeValue<T>(ref T value);
    }

    public struct BufferSerializer<TReaderWriter> where TReaderWriter : IReaderWriter
    {
        readonly TReaderWriter _readerWriter;

        internal BufferSerializer(TReaderWriter readerWriter) { _readerWriter = readerWriter; }

        public bool IsReader => _readerWriter.IsReader;
        public bool IsWriter => _readerWriter.IsWriter;

        /// <summary>Writes the value, or reads it back in place.</summary>
        public void SerializeValue<T>(ref T value) => _readerWriter.SerializeValue(ref value);
    }

    internal readonly struct BufferSerializerWriter : IReaderWriter
    {
        readonly BinaryWriter _writer;

        internal BufferSerializerWriter(BinaryWriter writer) { _writer = writer; }

        public bool IsReader => false;
        public bool IsWriter => true;
        public void SerializeValue<T>(ref T value) => NetCodec.Write(_writer, value);
    }

    internal readonly struct BufferSerializerReader : IReaderWriter
    {
        readonly BinaryReader _reader;

        internal BufferSerializerReader(BinaryReader reader) { _reader = reader; }

        public bool IsReader => true;
        public bool IsWriter => false;
        public void SerializeValue<T>(ref T value) => value = NetCodec.Read<T>(_reader);
    }

    internal static class NetCodec
    {
        internal static void Write<T>(BinaryWriter writer, T value) => Write(writer, typeof(T), value);

        internal static T Read<T>(BinaryReader reader) => (T)Read(reader, typeof(T));

        /// <summary>Enums go as their underlying number; arrays as a length (-1: null) and items.</summary>
        internal static void Write(BinaryWriter w, Type type, object value)
        {
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean: w.Write(Convert.ToBoolean(value)); return;
                case TypeCode.Byte: w.Write(Convert.ToByte(value)); return;
                case TypeCode.SByte: w.Write(Convert.ToSByte(value)); return;
                case TypeCode.Int16: w.Write(Convert.ToInt16(value)); return;
                case TypeCode.UInt16: w.Write(Convert.ToUInt16(value)); return;
                case TypeCode.Int32: w.Write(Convert.ToInt32(value)); return;
                case TypeCode.UInt32: w.Write(Convert.ToUInt32(value)); return;
                case TypeCode.Int64: w.Write(Convert.ToInt64(value)); return;
                case TypeCode.UInt64: w.Write(Convert.ToUInt64(value)); return;
                case TypeCode.Single: w.Write((float)value); return;
                case TypeCode.Double: w.Write((double)value); return;
                case TypeCode.String: w.Write((string)value ?? string.Empty); return;
            }
            if (type.IsArray)
            {
                var array = (Array)value;
                w.Write(array == null ? -1 : array.Length);
                for (int i = 0; array != null && i < array.Length; i++) Write(w, type.GetElementType(), array.GetValue(i));
            }
            else if (value is INetworkSerializable serializable)
            {
                serializable.NetworkSerialize(new BufferSerializer<BufferSerializerWriter>(new BufferSerializerWriter(w)));
            }
            else if (value is Vector3 v)
            {
                w.Write(v.x); w.Write(v.y); w.Write(v.z);
            }
            else if (value is Quaternion q)
            {
                w.Write(q.x); w.Write(q.y); w.Write(q.z); w.Write(q.w);
            }
            else throw new NotSupportedException("[Netcode] Cannot serialize " + type);
        }

        internal static object Read(BinaryReader r, Type type)
        {
            object primitive = Type.GetTypeCode(type) switch
            {
                TypeCode.Boolean => r.ReadBoolean(),
                TypeCode.Byte => r.ReadByte(),
                TypeCode.SByte => r.ReadSByte(),
                TypeCode.Int16 => r.ReadInt16(),
                TypeCode.UInt16 => r.ReadUInt16(),
                TypeCode.Int32 => r.ReadInt32(),
                TypeCode.UInt32 => r.ReadUInt32(),
                TypeCode.Int64 => r.ReadInt64(),
                TypeCode.UInt64 => r.ReadUInt64(),
                TypeCode.Single => r.ReadSingle(),
                TypeCode.Double => r.ReadDouble(),
                TypeCode.String => r.ReadString(),
                _ => null,
            };
            if (primitive != null) return type.IsEnum ? Enum.ToObject(type, primitive) : primitive;
            if (type.IsArray)
            {
                int length = r.ReadInt32();
                if (length < 0) return null;
                var array = Array.CreateInstance(type.GetElementType(), length);
                for (int i = 0; i < length; i++) array.SetValue(Read(r, type.GetElementType()), i);
                return array;
            }
            if (typeof(INetworkSerializable).IsAssignableFrom(type))
            {
                // Boxed, so NetworkSerialize fills the value that is returned.
                var value = (INetworkSerializable)Activator.CreateInstance(type);
                value.NetworkSerialize(new BufferSerializer<BufferSerializerReader>(new BufferSerializerReader(r)));
                return value;
            }
            if (type == typeof(Vector3)) return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            if (type == typeof(Quaternion)) return new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            throw new NotSupportedException("[Netcode] Cannot serialize " + type);
        }
    }
}
