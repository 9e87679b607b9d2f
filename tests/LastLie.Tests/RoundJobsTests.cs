/*
 * Drives the game inside the test process through its menus, HUD and services, against separately
 * started bot processes, and checks both the game's state and what it logs. Each test boots the
 * game in the constructor. Round hosts from the play page on shortened timers, starts two bot
 * processes that join over loopback, starts the round and waits for Gameplay. Its Dispose stops
 * the bots, copies the saved config back and returns to the menu. StandAt, Hold and FarFrom move
 * and act as the local player, LogTap captures console output so that log lines can be awaited,
 * and Texts reads the text under a UI element for button and roster lookups.
 */
using System;
using System.IO;
using System.Linq;
using LastLie.Art;
using LastLie.Data;
using LastLie.Events;
using LastLie.Gameplay;
using LastLie.Map;
using LastLie.Networking;
using LastLie.Players;
using LastLie.Tasks;
using LastLie.UI;
using LastLie.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static LastLie.Tests.BootedGame;

namespace LastLie.Tests
{
    /// <summary>Jobs of a round the test process plays, as the host with two bot processes, or as a client.</summary>
    [Collection("Booted game")]
    public class RoundJobsTests
    {
        /// <summary>
        /// Runs before every test, since xunit builds a new instance for each test.
        /// </summary>
        public RoundJobsTests() => Boot();

        /// <summary>A hosted round on short timers with bots B1 and B2, in Gameplay; the config is restored after.</summary>
        internal sealed class Round : IDisposable
        {
            /// <summary>
            /// A clone of the shared config, taken before any tuning; Dispose copies its public
            /// fields back.
            /// </summary>
            readonly GameConfig _saved = UnityEngine.Object.Instantiate(GameDatabase.Config);
            internal PlayerProcess _b1, _b2;
            public GameSession S => GameSession.Instance;

            public Round(float gameplay = 120f, float discussion = 60f, string botArgs = "", Action<GameConfig> tune = null)
            {
                // If a step fails part way through, any bot already started is still stopped and
                // the config restored, then the exception is rethrown.
                try
                {
                    BackToMenu();
                    var c = GameDatabase.Config;
                    // The countdown and role reveal are shortened so Gameplay arrives within about
                    // a second.
                    c.startingCountdown = c.roleReveal = 0.5f;
                    c.gameplay = gameplay; c.discussion = discussion; c.voting = 60f; c.result = 30f;
                    // Emergency meetings unlock at once unless a test tunes the delay, as the
                    // meeting test does with 4 s.
                    c.firstEventDelay = 1000f; c.emergencyMeetingUnlockDelay = 0f;
                    // tune runs after all the values above and before hosting, so a test can
                    // override any of them.
                    tune?.Invoke(c);
                    int port = HostFromPlayPage();
                    _b1 = PlayerProcess.Start("B1", $"-join 127.0.0.1 -port {port} -bot -name B1 {botArgs}");
                    _b2 = PlayerProcess.Start("B2", $"-join 127.0.0.1 -port {port} -bot -name B2 {botArgs}");
                    // Both bots must be connected and ready within 60 s before the round can
                    // start; their logs are the failure message.
                    Assert.True(RunUntil(() => S.Registry.Where(p => p.Connected && p.Ready).Count == 2, 60f), _b1 + "\n" + _b2);
                    Click(Manager.Lobby, "Start round");
                    // Reaching Gameplay is not enough: the wait also needs the local role
                    // assigned, so tests can read it at once.
                    Assert.True(RunUntil(() => S.Match.Current == MatchPhase.Gameplay && S.Roles.LocalRole != RoleType.None, 30f));
                }
                catch { Dispose(); throw; }
            }

            public void Dispose()
            {
                // The null checks cover a constructor that failed before both bots existed.
                _b1?.Dispose();
                _b2?.Dispose();
                // Reflection copies every public field from the clone, undoing both the defaults
                // above and any tune.
                foreach (var f in typeof(GameConfig).GetFields()) f.SetValue(GameDatabase.Config, f.GetValue(_saved));
                BackToMenu();
            }
        }

        /// <summary>Keeps what the in-process game logs (Debug.Log writes to Console.Out).</summary>
        internal sealed class LogTap : StringWriter
        {
            /// <summary>
            /// Field initializers run before the constructor body, so this holds the writer that
            /// was in use before the tap took over, and Dispose puts it back.
            /// </summary>
            readonly TextWriter _out = Console.Out;
            public LogTap() => Console.SetOut(this);
            /// <summary>
            /// Searches everything written since the tap was installed; earlier output is not seen.
            /// </summary>
            public bool Has(string text) { lock (Console.Out) return ToString().Contains(text); }
            protected override void Dispose(bool disposing) { Console.SetOut(_out); base.Dispose(disposing); }
        }

        static PlayerController Me => PlayerController.Local;

        internal static void StandAt(Vector3 p)
        {
            // The height is kept from the current position, so only the position across the floor
            // changes.
            p.y = Me.transform.position.y;
            Me.TeleportRpc(p, 0f);
            // A few frames let the teleport take effect before the caller checks the position.
            Frames(3);
        }

        /// <summary>Holds "interact" (the interactor's hold input) until the condition holds.</summary>
        internal static bool Hold(Func<bool> done, float seconds = 6f)
        {
            var i = Me.GetComponent<PlayerInteractor>();
            // The hold input is released for two frames before pressing, so the hold starts afresh
            // even if it was left on.
            i.BotHold = false;
            Frames(2);
            i.BotHold = true;
            // Returns whether the condition held in time; finally releases the input even on a
            // timeout or an exception.
            try { return RunUntil(done, seconds); }
            finally { i.BotHold = false; }
        }

        /// <summary>
        /// Takes the task station at the greatest distance from p; First throws if the scene has
        /// none.
        /// </summary>
        internal static Vector3 FarFrom(Vector3 p) => UnityEngine.Object.FindObjectsByType<TaskStation>(FindObjectsSortMode.None)
            .Select(t => t.Position).OrderByDescending(t => Vector3.Distance(t, p)).First();

        /// <summary>
        /// Includes text in nested children, so a button's label is found under the button.
        /// </summary>
        static string[] Texts(Component c) => c.GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text).ToArray();

        [Fact]
        public void A_lobby_client_readies_recolours_renames_restyles_chats_cannot_start_and_leaves()
        {
            BackToMenu();
            var conn = ConnectionService.Instance;
            var savedName = conn.PlayerName;
            int port = FreePort();
            // Here the host is a bot process, and the test process joins it as a client.
            using var host = PlayerProcess.Start("Hostbot", $"-host -port {port} -bot -name Hostbot");
            try
            {
                // Joining waits until the host has logged a JOIN, with 60 s allowed for the
                // process to start.
                Assert.True(RunUntil(() => host.Has("JOIN |"), 60f), host.ToString());
                Click(Manager.Menu, "Play");
                Field(Manager.Play, "Host address").text = "127.0.0.1";
                Field(Manager.Play, "Port", 1).text = port.ToString();
                Click(Manager.Play, "Join");
                Assert.True(RunUntil(() => Manager.Lobby.Visible && GameSession.Instance != null && GameSession.Instance.TryGetLocal(out _), 30f));
                var s = GameSession.Instance;
                // Re-reads the local record on every call, so waits see updates from the server.
                PlayerInfo Mine() { s.TryGetLocal(out var me); return me; }
                var roster = Manager.Lobby.Root.GetComponentInChildren<PlayerListView>();
                // The roster must list the host bot and mark the local player with "(you)".
                Assert.True(RunUntil(() => Texts(roster).Any(t => t.StartsWith("Hostbot")) && Texts(roster).Any(t => t.Contains("(you)"))));

                Click(Manager.Lobby, "Ready");
                // Ready is confirmed three ways: the record, the roster label and the text "Not
                // ready" being shown.
                Assert.True(RunUntil(() => Mine().IsReady && Texts(roster).Any(t => t.Contains("READY")) && Shows("Not ready")));

                int colour = Mine().ColorIndex;
                Manager.Lobby.Root.GetComponentsInChildren<Button>().First(b => Texts(b).Any(t => t.StartsWith("Colour"))).onClick.Invoke();
                // Any change of the colour index passes; the new value is not predicted.
                Assert.True(RunUntil(() => Mine().ColorIndex != colour));

                Field(Manager.Lobby, "Your name").text = "Renamed";
                Click(Manager.Lobby, "Rename");
                Assert.True(RunUntil(() => Mine().Name.ToString() == "Renamed" && Texts(roster).Any(t => t.StartsWith("Renamed"))));

                var look = Mine().Look;
                Click(Manager.Lobby, ">");
                // The new look must differ from the old one and equal the connection's local look,
                // so the session record follows the locally chosen look.
                Assert.True(RunUntil(() => !Mine().Look.Equals(look) && Mine().Look.Equals(conn.LocalLook)));

                Field(Manager.Lobby, "Say something…  (Enter)").text = "hello room";
                Click(Manager.Lobby, "Send");
                Assert.True(RunUntil(() => ChatService.History.Any(l => l.Sender == "Renamed" && l.Text == "hello room")));

                // Only the host may start: the button is hidden, and a request is refused by the server.
                Assert.DoesNotContain(Manager.Lobby.Root.GetComponentsInChildren<Button>(), b => Texts(b).Contains("Start round"));
                s.RequestStart();
                Assert.True(RunUntil(() => host.LinesWith("REJECT START").Any(l => l.Contains("is not the host")), 15f), host.ToString());
                Assert.Equal(MatchPhase.Lobby, s.Match.Current);

                Click(Manager.Lobby, "Leave");
                // Leaving must both show the menu and bring the connection to Offline.
                Assert.True(RunUntil(() => Manager.Menu.Visible && conn.State == ConnectionState.Offline));
            }
            finally
            {
                // The player name held at the start is put back even if a check failed.
                conn.PlayerName = savedName;
            }
        }

        [Fact]
        public void The_hud_shows_role_tasks_and_progress_and_the_pause_menu_opens_and_resumes()
        {
            using var r = new Round();
            Assert.True(RunUntil(() => Manager.Hud.Visible));
            Frames(3);
            // The role name is shown upper-cased on the HUD.
            Assert.True(Shows(r.S.Roles.LocalDefinition.displayName.ToUpperInvariant()));
            Assert.NotEmpty(r.S.Tasks.LocalTasks);
            Assert.True(Shows(r.S.Tasks.LocalTasks[0].Def.displayName));
            Assert.True(Shows("TEAM PROGRESS"));

            Manager.Pause.Show();   // what the pause key does in a match (UIManager.HandleKeys)
            Frames(3);
            // The pause menu must show its title and block game input.
            Assert.True(Manager.Pause.Visible && Shows("PAUSED") && GameInput.Blocked);
            Assert.Contains(Manager.Pause.Root.GetComponentsInChildren<Button>(), b => Texts(b).Contains("End room"));
            Click(Manager.Pause, "Resume");
            // Resume must hide the menu and unblock input, and the match must stay in Gameplay.
            Assert.True(RunUntil(() => !Manager.Pause.Visible && !GameInput.Blocked));
            Assert.Equal(MatchPhase.Gameplay, r.S.Match.Current);
        }

        [Fact]
        public void Each_random_event_started_by_the_server_has_its_effect()
        {
            using var r = new Round();
            var s = r.S;
            var events = GameDatabase.Instance.events;
            GameEventDefinition Start<T>() where T : GameEventDefinition
            {
                // Finds the index of the first event definition of type T; the server starts
                // events by index.
                int i = Array.FindIndex(events, e => e is T);
                s.Events.ServerStart(i);
                Frames(3);
                // After three frames, the active event index must be the one started, and its
                // upper-cased name must be shown.
                Assert.Equal(i, s.Events.ActiveEvent.Value);
                Assert.True(Shows(events[i].displayName.ToUpperInvariant()));
                return events[i];
            }

            Start<BlackoutEvent>();
            Assert.True(s.Sabotage.Blackout);
            var chaos = (ChaosEvent)Start<ChaosEvent>();
            // Chaos must set one of its configured speed multipliers.
            Assert.Contains(s.Events.SpeedMultiplier.Value, chaos.speedMultipliers);
            Start<DoorLockdownEvent>();
            Assert.Contains(Door.All, d => s.Sabotage.IsDoorLocked(d.doorId));
            Assert.Equal(1f, s.Events.SpeedMultiplier.Value);   // chaos ended when the next event began
            var coins = (DoubleCoinsEvent)Start<DoubleCoinsEvent>();
            Assert.Equal(coins.multiplier, s.Tasks.CoinMultiplier);

            var package = (MysteryPackageEvent)Start<MysteryPackageEvent>();
            Assert.True(s.Events.PackageActive.Value);
            // Starting the package ended double coins, so the multiplier is back to 1.
            Assert.Equal(1, s.Tasks.CoinMultiplier);
            // The tap is installed before the claim so that the claim log is caught.
            using var log = new LogTap();
            StandAt(s.Events.PackagePosition.Value);
            // Holds at the package until it is no longer active, that is, until it has been
            // claimed.
            Assert.True(Hold(() => !s.Events.PackageActive.Value));
            Assert.True(RunUntil(() => Shows("opened the Mystery Package!") && log.Has("PACKAGE | claimed by")));
            // The Liar gets recharged sabotages; a citizen gets intel or the coins.
            if (s.Roles.LocalIsLiar) Assert.True(RunUntil(() => Shows("Jackpot")));
            else Assert.True(RunUntil(() => Shows("Intel:") || s.Registry.ByClient(0).RoundCoins == package.coinReward));
        }

        [Fact]
        public void An_emergency_meeting_opens_discussion_and_is_refused_while_charging_far_used_up_or_off_round()
        {
            // Meetings unlock 4 s into Gameplay for this test.
            using var r = new Round(tune: c => c.emergencyMeetingUnlockDelay = 4f);
            var s = r.S;
            var button = EmergencyButton.Instance;
            s.RequestEmergencyMeeting();
            // The request comes at once, so it falls inside the 4 s charge.
            Assert.True(RunUntil(() => Shows("The emergency button is still charging.")));

            // Waits on the network clock until 4.2 s after Gameplay began, just past the unlock.
            Assert.True(RunUntil(() => NetClock.Now - s.Match.GameplayStartedAt.Value > 4.2));
            // Standing at the farthest task station exercises the distance check.
            StandAt(FarFrom(button.Position));
            s.RequestEmergencyMeeting();
            Assert.True(RunUntil(() => Shows("Get closer to the emergency button.")));

            // One meeting per player per round: the round has one Gameplay phase, so the used-up
            // charge is set on the server record here rather than spent by a first meeting.
            var me = s.Registry.ByClient(0);
            me.MeetingsLeft = 0;
            StandAt(button.Position);
            s.RequestEmergencyMeeting();
            Assert.True(RunUntil(() => Shows("You already used your emergency meeting.")));
            Assert.Equal(MatchPhase.Gameplay, s.Match.Current);

            me.MeetingsLeft = 1;
            // With a charge restored and standing at the button, holding interact calls the
            // meeting.
            Assert.True(Hold(() => s.Match.Current == MatchPhase.Discussion));
            Assert.Equal($"{me.Name} called an emergency meeting!", s.Match.PhaseMessage.Value.ToString());
            Assert.Equal(DiscussionTrigger.EmergencyMeeting, s.Match.LastTrigger.Value);
            // Calling the meeting used the one charge.
            Assert.Equal(0, me.MeetingsLeft);
            s.RequestEmergencyMeeting();
            // A request during Discussion is refused because of the phase.
            Assert.True(RunUntil(() => Shows("Meetings can only be called during the round.")));
        }

        [Fact]
        public void Discussion_carries_chat_and_moves_to_voting_once_everyone_asks_to_continue()
        {
            // With 3 s of Gameplay and no meeting called, the timer moves the round to Discussion.
            using var r = new Round(gameplay: 3f);
            var s = r.S;
            Assert.True(RunUntil(() => Manager.Discussion.Visible, 15f));
            Frames(3);
            Field(Manager.Discussion, "Say something…  (Enter)").text = "I saw B1 near the reactor";
            Click(Manager.Discussion, "Send");
            Assert.True(RunUntil(() => ChatService.History.Any(l => l.Text == "I saw B1 near the reactor")));

            // Both bots ask to continue; it still waits for the host.
            Assert.True(RunUntil(() => s.Registry.Where(p => p.WantsSkip).Count == 2, 15f));
            // A few frames pass to show that the two bot requests alone do not end the discussion.
            Frames(5);
            Assert.Equal(MatchPhase.Discussion, s.Match.Current);
            Click(Manager.Discussion, "Continue to vote");
            Assert.True(RunUntil(() => s.Match.Current == MatchPhase.Voting && Manager.Voting.Visible, 5f));
            Assert.True(s.Match.TimeRemaining > 50f);   // the voting clock, not a discussion timeout
        }

        [Fact]
        public void A_vote_on_the_voting_screen_ejects_a_player_shown_as_a_ghost_and_the_result_appears()
        {
            // The bots vote for B2 (B2, who cannot vote for itself, skips): with the host's vote B2 has a majority.
            using var r = new Round(gameplay: 3f, discussion: 2f, botArgs: "-herdvote B2");
            var s = r.S;
            Assert.True(RunUntil(() => Manager.Voting.Visible, 20f));
            Frames(3);
            // The vote card is the first button with a text that is exactly "B2".
            var card = Manager.Voting.Root.GetComponentsInChildren<Button>().First(b => Texts(b).Contains("B2"));
            card.onClick.Invoke();
            Frames(2);
            Assert.True(Shows("Selected B2"));
            Click(Manager.Voting, "Confirm vote");
            Assert.True(RunUntil(() => Manager.Result.Visible, 15f));   // everyone voted: voting ends early

            var result = s.Match.LastResult.Value;
            Assert.True(result.HasEjected);
            Assert.Equal("B2", result.EjectedName.ToString());
            // Either banner is accepted, since the winner depends on whether B2 was the Liar.
            Assert.True(RunUntil(() => Shows(result.Winner == Winner.Citizens ? "CITIZENS WIN" : "LIAR SURVIVES")));

            var ghost = PlayerController.All.First(p => p.OwnerClientId == result.EjectedClientId).GetComponent<PlayerVisual>();
            // Passing true includes inactive renderers, so hidden parts of the model are checked
            // too.
            var renderers = ghost.rig.model.GetComponentsInChildren<Renderer>(true);
            Assert.NotEmpty(renderers);
            Assert.NotNull(ghost.ghostMaterial);
            Assert.True(RunUntil(() => renderers.All(x => x.sharedMaterial == ghost.ghostMaterial)));
            Assert.All(renderers, x => Assert.False(x.enabled));   // hidden from the living host
        }

        [Fact]
        public void The_local_character_wears_its_name_and_look_plays_emotes_and_the_camera_follows_it()
        {
            BackToMenu();
            // Hosts alone, with no bots and no round, to check the lobby character.
            HostFromPlayPage();
            Assert.True(RunUntil(() => Me != null));
            var s = GameSession.Instance;
            var visual = Me.GetComponent<PlayerVisual>();
            PlayerInfo Mine() { s.TryGetLocal(out var me); return me; }
            // The name tag must show the session record's name.
            Assert.True(RunUntil(() => visual.nameTag.text == Mine().Name.ToString()));

            var before = Mine().Look;
            // The second ">" button is clicked; any change of look is accepted as long as the rig
            // then wears it.
            Manager.Lobby.Root.GetComponentsInChildren<Button>().Where(b => Texts(b).Contains(">")).ElementAt(1).onClick.Invoke();
            var rig = visual.rig;
            // Wears checks that the variant at each look index is active for hair, outfit, hat and
            // accessory.
            bool Wears(Appearance a) => rig.hairVariants[a.Hair].activeSelf && rig.outfitVariants[a.Outfit].activeSelf
                                        && rig.hatVariants[a.Hat].activeSelf && rig.accessoryVariants[a.Accessory].activeSelf;
            Assert.True(RunUntil(() => !Mine().Look.Equals(before) && Wears(Mine().Look)));

            Emote played = default;
            Me.EmotePlayed += e => played = e;
            // Calls the private RPC through reflection with emote 1 and default params; the
            // EmotePlayed handler records what reached the character.
            typeof(PlayerController).GetMethod("EmoteRpc", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(Me, new object[] { (Emote)1, default(Unity.Netcode.RpcParams) });   // what an emote key sends
            Assert.True(RunUntil(() => played == (Emote)1));

            var cam = CameraFollow.Instance.transform;
            // Thirty frames let the camera settle before its offset from the player is taken.
            Frames(30);
            var offset = cam.position - Me.transform.position;
            var from = Me.transform.position;
            // Moves 1.5 m past the farthest station, and the next line requires the move to be
            // over 5 m.
            StandAt(FarFrom(from) + Vector3.right * 1.5f);
            Assert.True(Vector3.Distance(from, Me.transform.position) > 5f);
            // The camera must restore the same offset, to within 0.5 m, within 10 s.
            Assert.True(RunUntil(() => Vector3.Distance(cam.position - Me.transform.position, offset) < 0.5f, 10f));
        }

        [Fact]
        public void A_task_step_held_at_its_station_counts_and_one_too_fast_or_too_far_is_refused()
        {
            using var r = new Round();
            var s = r.S;
            // Picks the first unfinished task and its current step; Step() below re-reads the same
            // task by index, so progress can be seen.
            var task = s.Tasks.LocalTasks.First(t => !t.Done);
            var step = task.Def.steps[task.Step];
            var station = TaskStation.Find(step.stationKey);
            int Step() => s.Tasks.LocalTasks.First(t => t.TaskIndex == task.TaskIndex).Step;
            int completed = s.Tasks.CompletedSteps.Value;
            using var log = new LogTap();

            StandAt(station.Position);
            // Beginning and completing in the same frame makes the hold far too short.
            s.Tasks.RequestBegin(step.stationKey);
            s.Tasks.RequestComplete(step.stationKey);
            Assert.True(RunUntil(() => log.Has($"completed {step.stationKey} too fast")));

            StandAt(FarFrom(station.Position));
            s.Tasks.RequestBegin(step.stationKey);
            // Waits the full hold time plus 0.2 s, with a condition that never holds, so only the
            // distance can fail.
            RunUntil(() => false, step.holdSeconds + 0.2f);
            s.Tasks.RequestComplete(step.stationKey);
            Assert.True(RunUntil(() => log.Has($"too far from {step.stationKey}")));
            // Neither refused attempt advanced the step.
            Assert.Equal(task.Step, Step());

            StandAt(station.Position);
            // Holding at the station allows 5 s more than the step needs.
            Assert.True(Hold(() => Step() > task.Step, step.holdSeconds + 5f), "hold at " + step.stationKey);
            if (s.Roles.LocalIsLiar)
            {
                Assert.True(RunUntil(() => log.Has($"{s.NameOf(0)} faked {task.Def.id}")));   // never counts
            }
            else
            {
                Assert.True(RunUntil(() => log.Has($"{s.NameOf(0)} did {task.Def.id}") && s.Tasks.CompletedSteps.Value > completed));
                // The coins and the toast are checked only when this was the task's last step.
                if (task.Step + 1 == task.Def.steps.Length)
                    Assert.True(RunUntil(() => s.Registry.ByClient(0).RoundCoins == task.Def.coinReward && Shows("Task complete!")));
            }
        }
    }
}
