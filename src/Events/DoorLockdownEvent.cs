/*
 * Door lockdown event that can start only when at least one door exists, then locks randomly drawn
 * doors for its duration through the sabotage system.
 */
using LastLie.Map;
using UnityEngine;

namespace LastLie.Events
{
    [CreateAssetMenu(menuName = "Last Lie/Events/Door Lockdown", fileName = "Event_DoorLockdown")]
    public class DoorLockdownEvent : GameEventDefinition
    {
        public int doorsToLock = 2;

        public override bool CanStart(EventContext ctx) => Door.All.Count > 0;

        public override void ServerBegin(EventContext ctx)
        {
            var doors = Door.All;
            // The number of draws is the smaller of doorsToLock and the door count.
            for (var i = 0; i < doorsToLock && i < doors.Count; i++)
            {
                var door = doors[ctx.Rng.Next(doors.Count)];
                ctx.Sabotage.LockDoor(door.doorId, duration);
            }
        }
    }
}
