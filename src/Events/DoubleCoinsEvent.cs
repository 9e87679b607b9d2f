/*
 * Double coins event that sets the task system's coin multiplier to its configured value while
 * active and resets it to 1 at the end.
 */
using UnityEngine;

namespace LastLie.Events
{
    [CreateAssetMenu(menuName = "Last Lie/Events/Double Coins", fileName = "Event_DoubleCoins")]
    public class DoubleCoinsEvent : GameEventDefinition
    {
        public int multiplier = 2;
        public override void ServerBegin(EventContext ctx) => ctx.Tasks.CoinMultiplier = multiplier;
        public override void ServerEnd(EventContext ctx) => ctx.Tasks.CoinMultiplier = 1;
    }
}
