/*
 * Match phases with fixed byte values, running from lobby to result.
 */
namespace LastLie.Data
{
    /// <summary>Top-level match flow.</summary>
    public enum MatchPhase : byte
    {
        Lobby = 0,
        Starting = 1,
        RoleReveal = 2,
        Gameplay = 3,
        Discussion = 4,
        Voting = 5,
        Result = 6
    }
}
