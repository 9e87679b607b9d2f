/*
 * Lists the display names for each cosmetic slot, along with the colours for tones and hats, as
 * static arrays indexed by the byte an Appearance stores. Count and Name both read through Names,
 * which maps a slot to its array. The length of each names array therefore sets the valid range
 * for that slot.
 */
using UnityEngine;

namespace LastLie.Art
{
    /// <summary>Every cosmetic option per slot. More sets are pure data.</summary>
    public static class CosmeticCatalog
    {
        public static int Count(CosmeticSlot slot) { return Names(slot).Length; }

        public static string[] Names(CosmeticSlot slot)
        {
            switch (slot)
            {
                case CosmeticSlot.Tone: return Tones;
                case CosmeticSlot.Hair: return Hairs;
                case CosmeticSlot.Outfit: return Outfits;
                case CosmeticSlot.Hat: return Hats;
                default: return Accessories;
            }
        }

        /// <summary>
        /// Out-of-range indices, negatives included, return "?" instead of throwing.
        /// </summary>
        public static string Name(CosmeticSlot slot, int index)
        {
            var names = Names(slot);
            return index >= 0 && index < names.Length ? names[index] : "?";
        }

        /// <summary>
        /// ToneColors is read by the same index, so both arrays list the eight tones in one order.
        /// A tone added here needs a matching skin and under-tone pair there.
        /// </summary>
        public static readonly string[] Tones = { "Peach", "Honey", "Amber", "Umber", "Sunny", "Ember", "Frost", "Indigo" };

        /// <summary>Skin and under-tone colour for each tone.</summary>
        public static readonly (Color skin, Color under)[] ToneColors =
        {
            (new Color(0.98f, 0.82f, 0.70f), new Color(0.26f, 0.16f, 0.10f)), // peach
            (new Color(0.93f, 0.72f, 0.56f), new Color(0.10f, 0.08f, 0.07f)), // honey
            (new Color(0.78f, 0.55f, 0.38f), new Color(0.13f, 0.09f, 0.07f)), // amber
            (new Color(0.52f, 0.35f, 0.24f), new Color(0.05f, 0.05f, 0.05f)), // umber
            (new Color(0.97f, 0.81f, 0.67f), new Color(0.88f, 0.64f, 0.28f)), // sunny
            (new Color(0.92f, 0.72f, 0.60f), new Color(0.72f, 0.25f, 0.14f)), // ember
            (new Color(0.66f, 0.46f, 0.33f), new Color(0.80f, 0.82f, 0.88f)), // frost
            (new Color(0.98f, 0.85f, 0.76f), new Color(0.32f, 0.38f, 0.90f)), // indigo
        };

        public static readonly string[] Hairs = { "Crop", "Spikes", "Bun", "Long" };
        public static readonly string[] Outfits = { "Field Jacket", "Hoodie", "Tech Vest" };
        public static readonly string[] Hats = { "None", "Beanie", "Cap", "Headset", "Hard Hat" };
        /// <summary>
        /// Parallel to Hats by index: entry 0, "None", pairs with Color.clear, and each later hat
        /// has one colour.
        /// </summary>
        public static readonly Color[] HatColors =
        {
            Color.clear,
            new Color(0.93f, 0.70f, 0.20f),
            new Color(0.16f, 0.22f, 0.36f),
            new Color(0.12f, 0.12f, 0.14f),
            new Color(1.00f, 0.82f, 0.10f),
        };

        public static readonly string[] Accessories = { "None", "Glasses", "Scarf", "Shoulder Lamp" };

        /// <summary>
        /// Shirt and Pants are single colours with no slot of their own, so no Appearance value
        /// selects between them.
        /// </summary>
        public static readonly Color Shirt = new Color(0.82f, 0.84f, 0.88f);
        public static readonly Color Pants = new Color(0.16f, 0.18f, 0.24f);
    }
}
