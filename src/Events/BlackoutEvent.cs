/*
 * Blackout event that may start only while no blackout is active, then forces one for its
 * configured duration.
 */
using UnityEngine;

namespace LastLie.Events
{
    [CreateAssetMenu(menuName = "Last Lie/Events/Blackout", fileName = "Event_Blackout")]
    public class BlackoutEvent : GameEventDefinition
    {
        public override bool CanStart(EventContext ctx) => !ctx.Sabotage.Blackout;
        public override void ServerBegin(EventContext ctx) => ctx.Sabotage.ForceBlackout(duration);
    }
}
