/*
 * Character poses stored as bytes with fixed values: normal, victory, defeat.
 */
namespace LastLie.Art
{
    public enum CharacterPose : byte
    {
        Normal = 0,
        Victory = 1,
        Defeat = 2
    }
}
