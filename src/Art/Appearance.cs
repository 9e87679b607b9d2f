/*
 * Holds a player's five cosmetic choices as catalog indices, one byte per slot, and moves them
 * between forms. Get and With read or replace a slot, Encode and Decode turn the struct into
 * comma-separated text and back, and NetworkSerialize writes it for Netcode. Sanitized checks
 * every slot against the CosmeticCatalog counts, so anything Decode returns is in range, and
 * Random draws only in-range values.
 */
using System;
using Unity.Netcode;

namespace LastLie.Art
{
    /// <summary>What a player is wearing. Everyone starts on the same look.</summary>
    [Serializable]
    public struct Appearance : INetworkSerializable, IEquatable<Appearance>
    {
        public byte Tone;
        public byte Hair;
        public byte Outfit;
        public byte Hat;
        public byte Accessory;

        /// <summary>
        /// Any slot value not matched earlier, Accessory included, falls to Accessory; With uses
        /// the same fallback.
        /// </summary>
        public byte Get(CosmeticSlot slot)
        {
            switch (slot)
            {
                case CosmeticSlot.Tone: return Tone;
                case CosmeticSlot.Hair: return Hair;
                case CosmeticSlot.Outfit: return Outfit;
                case CosmeticSlot.Hat: return Hat;
                default: return Accessory;
            }
        }

        /// <summary>
        /// The struct is copied, so the caller's value keeps its old slot and only the returned
        /// copy holds the new one.
        /// </summary>
        public Appearance With(CosmeticSlot slot, byte value)
        {
            var copy = this;
            switch (slot)
            {
                case CosmeticSlot.Tone: copy.Tone = value; break;
                case CosmeticSlot.Hair: copy.Hair = value; break;
                case CosmeticSlot.Outfit: copy.Outfit = value; break;
                case CosmeticSlot.Hat: copy.Hat = value; break;
                default: copy.Accessory = value; break;
            }
            return copy;
        }

        /// <summary>
        /// An out-of-range slot is reset to 0, not clamped: with four hairs, Hair 7 becomes 0
        /// rather than 3.
        /// </summary>
        public Appearance Sanitized()
        {
            var a = this;
            foreach (CosmeticSlot slot in Enum.GetValues(typeof(CosmeticSlot)))
                if (a.Get(slot) >= CosmeticCatalog.Count(slot)) a = a.With(slot, 0);
            return a;
        }

        /// <summary>
        /// One method both reads and writes, so the five fields must keep this order on every peer.
        /// </summary>
        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            serializer.SerializeValue(ref Tone);
            serializer.SerializeValue(ref Hair);
            serializer.SerializeValue(ref Outfit);
            serializer.SerializeValue(ref Hat);
            serializer.SerializeValue(ref Accessory);
        }

        public bool Equals(Appearance o) { return Tone == o.Tone && Hair == o.Hair && Outfit == o.Outfit && Hat == o.Hat && Accessory == o.Accessory; }
        public override bool Equals(object obj) { return obj is Appearance && Equals((Appearance)obj); }
        public override int GetHashCode() { return Tone | (Hair << 8) | (Outfit << 16) | (Hat << 24) ^ Accessory; }

        public string Encode() { return string.Format("{0},{1},{2},{3},{4}", Tone, Hair, Outfit, Hat, Accessory); }

        public static Appearance Decode(string s)
        {
            var a = new Appearance();
            if (string.IsNullOrEmpty(s)) return a;
            var parts = s.Split(',');
            // Missing or unparsable fields read as 0, and "300" fails byte parsing, so "2,300"
            // gives Tone 2 and every other slot 0.
            byte P(int i) { byte v; return i < parts.Length && byte.TryParse(parts[i], out v) ? v : (byte)0; }
            a.Tone = P(0); a.Hair = P(1); a.Outfit = P(2); a.Hat = P(3); a.Accessory = P(4);
            return a.Sanitized();
        }

        /// <summary>
        /// Next(n) returns 0 to n-1, so each pick already lies inside its slot's catalog.
        /// </summary>
        public static Appearance Random(System.Random rng)
        {
            return new Appearance
            {
                Tone = (byte)rng.Next(CosmeticCatalog.Count(CosmeticSlot.Tone)),
                Hair = (byte)rng.Next(CosmeticCatalog.Count(CosmeticSlot.Hair)),
                Outfit = (byte)rng.Next(CosmeticCatalog.Count(CosmeticSlot.Outfit)),
                Hat = (byte)rng.Next(CosmeticCatalog.Count(CosmeticSlot.Hat)),
                Accessory = (byte)rng.Next(CosmeticCatalog.Count(CosmeticSlot.Accessory))
            };
        }
    }
}
