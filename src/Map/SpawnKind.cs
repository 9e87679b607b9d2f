/*
 * Tells player spawn points apart from package spawn points.
 */
namespace LastLie.Map
{
    public enum SpawnKind
    {
        Player,
        Package
    }
}
