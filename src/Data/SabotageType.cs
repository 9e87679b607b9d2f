/*
 * Sabotage kinds stored as bytes, numbered from zero in order.
 */
namespace LastLie.Data
{
    public enum SabotageType : byte
    {
        Lights,
        DoorLock,
        FakeTask,
        Blackout
    }
}
