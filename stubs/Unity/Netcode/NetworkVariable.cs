// Stand-in for Unity Netcode's NetworkVariable<T>, NetworkList<T> and their permissions and events:
// values with change callbacks, write rights checked once spawned, and a dirty flag plus value
// (de)serialization for replication (a whole value, or a whole list, per change).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Unity.Netcode
{
    public enum NetworkVariableReadPermission { Everyone, Owner }

    public enum NetworkVariableWritePermission { Server, Owner }

    public abstract class NetworkVariableBase
    {
        /// <summary>
        /// ReadPerm is stored but never checked in this stub, so every client receives the value;
        /// in Netcode, Owner read permission sends it only to the owner and the server.
        /// </summary>
        public readonly NetworkVariableReadPermission ReadPerm;
        public readonly NetworkVariableWritePermission WritePerm;

        /// <summary>Set when the owning object spawns.</summary>
        internal NetworkBehaviour Behaviour;
        /// <summary>Changed locally since the last replication.</summary>
        internal bool IsDirty;

        protected NetworkVariableBase(NetworkVariableReadPermission readPerm, NetworkVariableWritePermission writePerm)
        {
            ReadPerm = readPerm;
            WritePerm = writePerm;
        }

        /// <summary>Before spawn anyone may write; after, the server or the owner as permitted.</summary>
        internal bool CheckWrite()
        {
            if (Behaviour == null || !Behaviour.IsSpawned) return true;
            if (WritePerm == NetworkVariableWritePermission.Server ? Behaviour.IsServer : Behaviour.IsOwner) return true;
            Debug.LogError($"[Netcode] {(Behaviour.IsServer ? "Server" : "Client")} is not allowed to write to this NetworkVariable of {Behaviour.GetType().Name}");
            return false;
        }

        internal abstract void WriteValue(BinaryWriter writer);

        /// <summary>Replaces the value with one received; with notify, raising the change events
        /// (none for the value an object spawns with).</summary>
        internal abstract void ReadValue(BinaryReader reader, bool notify);
    }

    public class NetworkVariable<T> : NetworkVariableBase
    {
        public delegate void OnValueChangedDelegate(T previousValue, T newValue);

        public OnValueChangedDelegate OnValueChanged;

        T _value;

        public NetworkVariable(T value = default,
            NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone,
            NetworkVariableWritePermission writePerm = NetworkVariableWritePermission.Server)
            : base(readPerm, writePerm)
        {
            _value = value;
        }

        public T Value
        {
            get => _value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value) || !CheckWrite()) return;
                IsDirty = true;
                Set(value);
            }
        }

        void Set(T value)
        {
            var previous = _value;
            _value = value;
            OnValueChanged?.Invoke(previous, value);
        }

        internal override void WriteValue(BinaryWriter writer) => NetCodec.Write(writer, _value);

        internal override void ReadValue(BinaryReader reader, bool notify)
        {
            var value = NetCodec.Read<T>(reader);
            if (!notify) _value = value;
            else if (!EqualityComparer<T>.Default.Equals(_value, value)) Set(value);
        }
    }

    public struct NetworkListEvent<T>
    {
        public enum EventType : byte { Add, Insert, Remove, RemoveAt, Value, Clear, Full }

        public EventType Type;
        public T Value;
        public T PreviousValue;
        public int Index;
    }

    public class NetworkList<T> : NetworkVariableBase, IEnumerable<T> where T : IEquatable<T>
    {
        public delegate void OnListChangedDelegate(NetworkListEvent<T> changeEvent);

        public event OnListChangedDelegate OnListChanged;

        readonly List<T> _list = new List<T>();

        public NetworkList() : base(NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server) { }

        public int Count => _list.Count;

        public T this[int index]
        {
            get => _list[index];
            set
            {
                if (!CheckWrite()) return;
                var previous = _list[index];
                _list[index] = value;
                Raise(NetworkListEvent<T>.EventType.Value, index, value, previous);
            }
        }

        public void Add(T item)
        {
            if (!CheckWrite()) return;
            _list.Add(item);
            Raise(NetworkListEvent<T>.EventType.Add, _list.Count - 1, item);
        }

        public void RemoveAt(int index)
        {
            if (!CheckWrite()) return;
            var item = _list[index];
            _list.RemoveAt(index);
            Raise(NetworkListEvent<T>.EventType.RemoveAt, index, item);
        }

        public List<T>.Enumerator GetEnumerator() => _list.GetEnumerator();

        IEnumerator<T> IEnumerable<T>.GetEnumerator() => _list.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => _list.GetEnumerator();

        void Raise(NetworkListEvent<T>.EventType type, int index, T value, T previous = default)
        {
            IsDirty = true;
            Notify(type, index, value, previous);
        }

        void Notify(NetworkListEvent<T>.EventType type, int index, T value, T previous = default)
            => OnListChanged?.Invoke(new NetworkListEvent<T> { Type = type, Index = index, Value = value, PreviousValue = previous });

        /// <summary>Writes the whole list (the state a late joiner receives).</summary>
        internal override void WriteValue(BinaryWriter writer) => NetCodec.Write(writer, _list.ToArray());

        /// <summary>Takes the whole list received; with notify, raises one Value event per changed
        /// entry, then RemoveAt for each dropped tail entry or Add for each new one.</summary>
        internal override void ReadValue(BinaryReader reader, bool notify)
        {
            // Unlike Netcode, which replays on each receiver the events the writer raised, this
            // stub sends the whole list and derives the events by position: a RemoveAt(0) on the
            // writer arrives as Value events for the shifted entries followed by a RemoveAt of the
            // last index.
            var items = NetCodec.Read<T[]>(reader);
            if (!notify)
            {
                _list.Clear();
                _list.AddRange(items);
                return;
            }
            for (int i = 0; i < Math.Min(items.Length, _list.Count); i++)
            {
                if (_list[i].Equals(items[i])) continue;
                var previous = _list[i];
                _list[i] = items[i];
                Notify(NetworkListEvent<T>.EventType.Value, i, items[i], previous);
            }
            while (_list.Count > items.Length)
            {
                int last = _list.Count - 1;
                var item = _list[last];
                _list.RemoveAt(last);
                Notify(NetworkListEvent<T>.EventType.RemoveAt, last, item);
            }
            for (int i = _list.Count; i < items.Length; i++)
            {
                _list.Add(items[i]);
                Notify(NetworkListEvent<T>.EventType.Add, i, items[i]);
            }
        }
    }
}
