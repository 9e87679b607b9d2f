/*
 * Cosmetic customisation slots, stored as bytes with fixed values from zero.
 */
namespace LastLie.Art
{
    public enum CosmeticSlot : byte
    {
        Tone = 0,
        Hair = 1,
        Outfit = 2,
        Hat = 3,
        Accessory = 4
    }
}
