/*
 * Chaos event that, on the server, sets the shared movement speed multiplier to one value drawn at
 * random from its list, then restores it to 1 when it ends.
 */
using UnityEngine;

namespace LastLie.Events
{
    [CreateAssetMenu(menuName = "Last Lie/Events/Chaos", fileName = "Event_Chaos")]
    public class ChaosEvent : GameEventDefinition
    {
        [Tooltip("One of these speed multipliers is picked at random.")]
        public float[] speedMultipliers = { 0.55f, 1.7f };

        public override void ServerBegin(EventContext ctx)
        {
            ctx.Events.SpeedMultiplier.Value =
                speedMultipliers[ctx.Rng.Next(speedMultipliers.Length)];
        }

        public override void ServerEnd(EventContext ctx) =>
            ctx.Events.SpeedMultiplier.Value = 1f;
    }
}
