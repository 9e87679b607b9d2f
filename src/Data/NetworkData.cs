/*
 * Defines the two value types that carry player state and round results over Netcode. Each struct
 * has a single NetworkSerialize method that both writes and reads, so its field order is the wire
 * layout on both ends. Equals compares every field, while GetHashCode uses only one key field, so
 * values that are equal always hash alike.
 */
using System;
using Unity.Collections;
using Unity.Netcode;

namespace LastLie.Data
{
    /// <summary>Replicated lobby/game state of one player.</summary>
    public struct PlayerInfo : INetworkSerializable, IEquatable<PlayerInfo>
    {
        public ulong ClientId;
        /// <summary>
        /// FixedString32Bytes keeps the struct unmanaged and fixed-size, and it holds at most 29
        /// bytes of UTF-8 text.
        /// </summary>
        public FixedString32Bytes Name;
        public byte ColorIndex;
        public bool IsHost;
        public bool IsReady;
        public bool IsConnected;
        public bool IsAlive;
        public bool HasVoted;
        public bool WantsSkip;
        public int Score;
        public LastLie.Art.Appearance Look;

        /// <summary>
        /// The same method writes on the sender and reads on the receiver, so adding or reordering
        /// a field here changes the layout for both sides. Look serializes its own fields last.
        /// </summary>
        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            serializer.SerializeValue(ref ClientId);
            serializer.SerializeValue(ref Name);
            serializer.SerializeValue(ref ColorIndex);
            serializer.SerializeValue(ref IsHost);
            serializer.SerializeValue(ref IsReady);
            serializer.SerializeValue(ref IsConnected);
            serializer.SerializeValue(ref IsAlive);
            serializer.SerializeValue(ref HasVoted);
            serializer.SerializeValue(ref WantsSkip);
            serializer.SerializeValue(ref Score);
            Look.NetworkSerialize(serializer);
        }

        public bool Equals(PlayerInfo o)
        {
            return ClientId == o.ClientId && Name.Equals(o.Name) && ColorIndex == o.ColorIndex
                && IsHost == o.IsHost && IsReady == o.IsReady && IsConnected == o.IsConnected
                && IsAlive == o.IsAlive && HasVoted == o.HasVoted && WantsSkip == o.WantsSkip
                && Score == o.Score && Look.Equals(o.Look);
        }

        public override bool Equals(object obj)
        {
            return obj is PlayerInfo other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Only ClientId is hashed. Equal values always share it, so the hash stays consistent
            // with Equals. Entries for the same client with different flags simply collide.
            return ClientId.GetHashCode();
        }
    }

    /// <summary>Replicated outcome of a finished round.</summary>
    public struct RoundResult : INetworkSerializable, IEquatable<RoundResult>
    {
        public int RoundNumber;
        public Winner Winner;
        public EndReason Reason;
        public ulong LiarClientId;
        public FixedString32Bytes LiarName;
        public bool HasEjected;
        public ulong EjectedClientId;
        public FixedString32Bytes EjectedName;

        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            serializer.SerializeValue(ref RoundNumber);
            // The this. prefix is needed because the field has the same name as the Winner type.
            serializer.SerializeValue(ref this.Winner);
            serializer.SerializeValue(ref Reason);
            serializer.SerializeValue(ref LiarClientId);
            serializer.SerializeValue(ref LiarName);
            serializer.SerializeValue(ref HasEjected);
            serializer.SerializeValue(ref EjectedClientId);
            serializer.SerializeValue(ref EjectedName);
        }

        public bool Equals(RoundResult o)
        {
            return RoundNumber == o.RoundNumber && this.Winner == o.Winner && Reason == o.Reason
                && LiarClientId == o.LiarClientId && LiarName.Equals(o.LiarName)
                && HasEjected == o.HasEjected && EjectedClientId == o.EjectedClientId
                && EjectedName.Equals(o.EjectedName);
        }

        public override bool Equals(object obj)
        {
            return obj is RoundResult other && Equals(other);
        }

        public override int GetHashCode()
        {
            // The round number alone is the hash, which is consistent because equal results have
            // equal round numbers.
            return RoundNumber;
        }
    }
}
