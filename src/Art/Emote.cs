/*
 * Emote identifiers stored as bytes, where zero means no emote.
 */
namespace LastLie.Art
{
    public enum Emote : byte
    {
        None = 0,
        Wave = 1,
        Cheer = 2,
        Shrug = 3
    }
}
