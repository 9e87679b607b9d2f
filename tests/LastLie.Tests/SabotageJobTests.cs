/*
 * Plays full rounds as the Liar in a booted game with bots, checking that finishing every task
 * calls a meeting and that each sabotage starts, pays coins, sets its cooldown and shows its
 * message. The Liar role comes from a private static command-line field set by reflection plus a
 * name override, and both are cleared afterwards. Server refusals are detected by counting lines
 * in the captured log.
 */
using System.Linq;
using System.Reflection;
using LastLie.Core;
using LastLie.Data;
using LastLie.Map;
using LastLie.Networking;
using LastLie.Players;
using LastLie.Sabotage;
using Xunit;
using static LastLie.Tests.BootedGame;
using static LastLie.Tests.RoundJobsTests;

namespace LastLie.Tests
{
    /// <summary>The host plays the Liar (forced by -forceliar) and starts each sabotage with its ability key.</summary>
    [Collection("Booted game")]
    public class SabotageJobTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the game is booted before every test;
        /// tests in the shared collection do not run in parallel.
        /// </summary>
        public SabotageJobTests() => Boot();

        /// <summary>Runs a body with this process's player named Liar and started with -forceliar Liar.</summary>
        static void AsLiar(System.Action body)
        {
            // The parsed argument array is private, so it is set directly instead of relaunching
            // the process.
            var args = typeof(CommandLineArgs).GetField("_args", BindingFlags.NonPublic | BindingFlags.Static);
            var conn = ConnectionService.Instance;
            // The local name must match the name after -forceliar for this player to be chosen as
            // Liar.
            conn.NameOverride = "Liar";
            args.SetValue(null, new[] { "game", "-forceliar", "Liar" });
            try
            {
                body();
            }
            finally
            {
                // Cleared in finally so a failing body does not leave the next test in the
                // collection playing as Liar.
                args.SetValue(null, null);
                conn.NameOverride = null;
            }
        }

        [Fact]
        public void Citizens_finishing_every_task_call_the_meeting()
        {
            AsLiar(() =>
            {
                // One task each lets the bots finish quickly; the phase must reach Discussion
                // within 90 s.
                using var r = new Round(tune: c => c.tasksPerPlayer = 1);
                Assert.True(RunUntil(() => r.S.Match.Current == MatchPhase.Discussion, 90f));
                Assert.Equal(1f, r.S.Tasks.Progress01);
                Assert.StartsWith("All tasks complete", r.S.Match.PhaseMessage.Value.ToString());
            });
        }

        [Fact]
        public void The_liar_cuts_the_lights_fixed_at_the_breaker_locks_a_door_rigs_a_station_and_blacks_out_each_once_per_cooldown()
        {
            AsLiar(() =>
            {
                using var r = new Round(tune: c => c.tasksPerPlayer = 6);   // the bots stay busy
                var s = r.S;
                var sab = s.Sabotage;
                var me = s.Registry.ByClient(0);
                Assert.True(s.Roles.LocalIsLiar);
                using var log = new LogTap();
                // Splitting on the text yields one more piece than it has occurrences, e.g. two
                // matches give three pieces; the lock guards the read against concurrent console
                // writes.
                int Count(string text) { lock (System.Console.Out) return log.ToString().Split(text).Length - 1; }
                // Single also checks that the player holds exactly one key for each sabotage type.
                SabotageAbility Key(SabotageType t) => PlayerController.Local.Abilities.OfType<SabotageAbility>().Single(a => a.Type == t);
                // A request past the key's local check is refused by the server and changes nothing.
                void Refused(SabotageType t)
                {
                    // Refusal is proven by a new "not ready" line while coins and the locked-door
                    // mask stay as they were.
                    int n = Count($"Liar {t} not ready"), coins = me.RoundCoins, doors = sab.LockedDoors.Value;
                    sab.RequestSabotage(t);
                    Assert.True(RunUntil(() => Count($"Liar {t} not ready") > n, 5f), t + " was not refused:\n" + log);
                    Assert.Equal((coins, doors), (me.RoundCoins, sab.LockedDoors.Value));
                }
                void Use(SabotageType t)
                {
                    Assert.True(RunUntil(() => Key(t).CooldownRemaining == 0f, 30f), t + " never ready");
                    int coins = me.RoundCoins;
                    Key(t).Activate();
                    // A started sabotage both logs its start and pays exactly Config.sabotageCoins
                    // once.
                    Assert.True(RunUntil(() => log.Has($"SABOTAGE | Liar started {t}") && me.RoundCoins == coins + s.Config.sabotageCoins, 5f), t + " not started");
                    // Above 20 s it cannot be the 10 s shared cooldown, so it is this key's own.
                    Assert.True(RunUntil(() => Key(t).CooldownRemaining > 20f, 5f));   // its own cooldown came back
                    Refused(t);
                }

                // Rig the station citizen B1 is walking to: the first citizen's step there glitches.
                string Heading() => r._b1.LinesWith("BOT |").LastOrDefault()?.Split("Heading to ").ElementAtOrDefault(1);
                string key = null;
                // Waits for FakeTask to be ready and for B1 to log a destination; the lambda
                // stores that station key as a side effect.
                Assert.True(RunUntil(() => Key(SabotageType.FakeTask).CooldownRemaining == 0f && (key = Heading()) != null, 30f));
                // The text after "Heading to " can carry surrounding whitespace, so it is trimmed
                // before lookup.
                var station = TaskStation.Find(key.Trim());
                // The rigged station is the one the Liar is standing at, as the confirmation
                // message below shows.
                StandAt(station.Position);
                Use(SabotageType.FakeTask);
                Assert.True(RunUntil(() => Shows($"{station.displayName} will glitch for the next citizen.")));
                Assert.True(RunUntil(() => log.Has($"hit a fake task at {station.stationKey}"), 30f), log.ToString());
                Assert.False(s.Tasks.ServerIsCorrupted(station.stationKey));   // used up

                // Clears the shared cooldown left by FakeTask so Lights can start at once.
                sab.ServerResetCooldowns(me);
                Use(SabotageType.Lights);
                Assert.True(sab.LightsOut && Shows("The lights are out!"));
                Refused(SabotageType.DoorLock);   // the shared cooldown holds every other sabotage too
                var breaker = BreakerPanel.Instance.Position;
                StandAt(breaker);
                // Finishing straight after beginning must be rejected as too fast.
                sab.RequestBeginFixLights();
                sab.RequestFixLights();
                Assert.True(RunUntil(() => log.Has("LIGHTS | fix too fast")));
                // A hold begun far away and waited out past LightsFixSeconds is still rejected,
                // and the lights stay out.
                StandAt(FarFrom(breaker));
                sab.RequestBeginFixLights();
                RunUntil(() => false, SabotageService.LightsFixSeconds + 0.2f);
                sab.RequestFixLights();
                Assert.True(RunUntil(() => log.Has("LIGHTS | too far from breaker")) && sab.LightsOut);
                StandAt(breaker);
                // Back at the breaker, a held fix must bring the lights back.
                Assert.True(Hold(() => !sab.LightsOut), "breaker hold");
                Assert.True(RunUntil(() => log.Has("LIGHTS | fixed by Liar") && Shows("Liar restored the lights.")));

                // The Mystery Package jackpot (ServerResetCooldowns) skips the 10 s shared cooldown between the others.
                var door = Door.All[0];
                // The door lock acts on the door the Liar stands by, the first in Door.All here.
                StandAt(door.transform.position);
                sab.ServerResetCooldowns(me);
                Use(SabotageType.DoorLock);
                // LockedDoors is a bit mask with one bit per door id, e.g. door 3 gives 8; only
                // this door's bit may be set.
                Assert.True(sab.IsDoorLocked(door.doorId) && sab.LockedDoors.Value == 1 << door.doorId);

                // Reset again so Blackout is not held by the shared cooldown that started with the
                // door lock.
                sab.ServerResetCooldowns(me);
                Use(SabotageType.Blackout);
                Assert.True(sab.Blackout && Shows("BLACKOUT!"));
            });
        }
    }
}
