/*
 * Player roles stored as bytes, with None as zero.
 */
namespace LastLie.Data
{
    public enum RoleType : byte
    {
        None = 0,
        Citizen = 1,
        Liar = 2
    }
}
