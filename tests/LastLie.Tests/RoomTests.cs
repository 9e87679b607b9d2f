/*
 * Checks rooms of player processes by reading their log lines rather than by driving the game.
 * Each room comes from the shared Rooms fixture as a task read through Result. Tests look at the
 * host's log, a bot's log picked by name, the exit codes or the screenshot folder. Rounds splits
 * the host log on the lobby-to-starting phase change, and Liar reads the liar's name from a
 * round's role assignment line. Most tests therefore work round by round, comparing the positions
 * of lines or counting them.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace LastLie.Tests
{
    /// <summary>Headless rooms of player processes (Rooms), judged by their [QA] log lines.</summary>
    [Collection("Rooms")]
    public class RoomTests
    {
        /// <summary>
        /// Set once by xunit from the shared collection fixture, so every test reads the same rooms
        /// instead of starting its own processes.
        /// </summary>
        readonly Rooms _rooms;

        public RoomTests(Rooms rooms) => _rooms = rooms;

        /// <summary>
        /// The failure message carries the missing text and the process's string form, so a failed
        /// check shows which player it was about.
        /// </summary>
        static void Has(PlayerProcess p, string text) => Assert.True(p.Has(text), $"no \"{text}\" in {p}");

        /// <summary>The host's log cut into rounds, each from its start to its return to the lobby.</summary>
        static string[][] Rounds(PlayerProcess host)
        {
            // Splitting on the phase change leaves each round beginning with the rest of that
            // line, hence the " (Round starting)" check below. Skip(1) drops everything logged
            // before the first round, and the last round runs to the end of the log.
            var rounds = string.Join("\n", host.Lines).Split("PHASE | Lobby -> Starting").Skip(1);
            return rounds.Select(r => r.Split('\n')).ToArray();
        }

        /// <summary>
        /// Single throws unless the round has exactly one role assignment line. The pattern only
        /// matches a line that reports one liar, and it captures the name word in brackets.
        /// </summary>
        static string Liar(string[] round) =>
            Regex.Match(round.Single(l => l.Contains("ROLE | Assigned")), @"liar count = 1 \((\w+)\)").Groups[1].Value;

        [Fact]
        public void Round_start_counts_down_and_picks_one_Liar_not_the_same_twice()
        {
            var rounds = Rounds(_rooms.Full.Result.Host);
            // The full room plays two rounds, so exactly two pieces must remain after the split.
            Assert.Equal(2, rounds.Length);
            foreach (var r in rounds)
            {
                Assert.StartsWith(" (Round starting)", r[0]);
                Assert.Contains(r, l => l.Contains("PHASE | Starting -> RoleReveal"));
                Assert.Contains(new[] { "Host", "B1", "B2" }, n => n == Liar(r));
            }
            // With one liar in each of the two rounds, the two rounds must pick different players.
            Assert.NotEqual(Liar(rounds[0]), Liar(rounds[1]));
        }

        [Fact]
        public void Forceliar_makes_the_named_player_the_Liar()
        {
            foreach (var room in new[] { _rooms.HerdCitizen, _rooms.HerdLiar, _rooms.Leavers })
                Assert.Equal("B1", Liar(Rounds(room.Result.Host)[0]));
            Assert.Equal("Host", Liar(Rounds(_rooms.TooFew.Result.Host)[0]));
        }

        [Fact]
        public void Bots_do_task_steps_and_only_the_Liar_fakes_them()
        {
            foreach (var r in new[] { _rooms.Full, _rooms.HerdCitizen, _rooms.HerdLiar }.SelectMany(t => Rounds(t.Result.Host)))
            {
                var liar = Liar(r);
                // Only step lines are kept; task lines without " step " are ignored.
                var steps = r.Where(l => l.Contains("[QA] TASK | ") && l.Contains(" step ")).ToArray();
                Assert.Contains(steps, l => l.Contains(" did "));
                // Both sides of the equality must be true or both false. A line about the liar
                // must say faked, and a line about anyone else must not: with liar B1, the line
                // "TASK | B2 faked" fails.
                foreach (var l in steps) Assert.True(l.Contains($"TASK | {liar} ") == l.Contains(" faked "), l);
            }
        }

        [Fact]
        public void The_Liar_is_refused_before_the_round_start_lock_ends_then_sabotages()
        {
            var hosts = new[] { _rooms.Full, _rooms.HerdCitizen, _rooms.HerdLiar }.Select(t => t.Result.Host).ToArray();
            foreach (var r in hosts.SelectMany(Rounds))
            {
                var liar = Liar(r);
                // This is the first refusal for the liar that gives a not-ready reason. FindIndex
                // gives -1 when none was logged.
                int refused = System.Array.FindIndex(r, l => Regex.IsMatch(l, $@"REJECT SABOTAGE \| {liar} \w+ not ready"));
                int started = System.Array.FindIndex(r, l => l.Contains($"SABOTAGE | {liar} started"));
                // A refusal must exist, and if a sabotage started it must come after the refusal.
                // A round with no start passes on the refusal alone, and the whole round is the
                // failure message.
                Assert.True(refused >= 0 && (started < 0 || refused < started), string.Join("\n", r));
            }
            // Each try after the lock can still miss its target; over four rounds one lands.
            Assert.Contains(hosts.SelectMany(h => h.LinesWith("[QA] SABOTAGE | ")), l => l.Contains(" started "));
        }

        [Fact]
        public void Random_events_start_and_end_within_each_round()
        {
            foreach (var r in Rounds(_rooms.Full.Result.Host))
            {
                // Takes the lines from the round start up to the first line that leaves Gameplay.
                var gameplay = r.TakeWhile(l => !l.Contains("PHASE | Gameplay ->")).ToArray();
                int started = gameplay.Count(l => l.Contains("EVENT | Started "));
                // Between one and three events must start during gameplay.
                Assert.InRange(started, 1, 3);
                // Ends are counted over the whole round up to the result line and must match the
                // starts, so each event has ended before the result is logged.
                Assert.Equal(started, r.TakeWhile(l => !l.Contains("RESULT |")).Count(l => l.Contains("EVENT | Ended ")));
            }
        }

        [Fact]
        public void A_herd_vote_ejects_a_citizen_and_the_Liar_wins()
        {
            var host = _rooms.HerdCitizen.Result.Host;
            // Three votes and one skip ejected B2 in this room.
            Has(host, "VOTE | Tally: 3 votes, 1 skips, ejected=B2");
            Has(host, "RESULT | round=1 winner=Liar reason=InnocentVotedOut liar=B1 ejected=B2");
        }

        [Fact]
        public void A_herd_vote_ejects_the_Liar_and_citizens_win()
        {
            var host = _rooms.HerdLiar.Result.Host;
            Has(host, "VOTE | Tally: 3 votes, 1 skips, ejected=B1");
            Has(host, "RESULT | round=1 winner=Citizens reason=LiarVotedOut liar=B1 ejected=B1");
        }

        [Fact]
        public void Every_wrong_action_the_bots_try_is_refused()
        {
            var host = _rooms.Full.Result.Host;
            Has(host, "REJECT START | client 1 is not the host");
            Has(host, "REJECT START | client 2 is not the host");
            Has(host, "REJECT TASK | ");
            // Nobody is the Liar in both rounds, so each of them tries once as a citizen.
            for (int id = 0; id < 3; id++) Has(host, $"REJECT SABOTAGE | client {id} cannot sabotage");
            Has(host, "tried to vote twice");
            foreach (var n in new[] { "Host", "B1", "B2" })
            {
                Has(host, $"REJECT VOTE | {n} voted outside voting phase");
                Has(host, $"REJECT CHAT | {n} chatted during Gameplay");
                Has(host, $"REJECT VOTE | {n} tried to vote for themselves");
                Has(host, $"REJECT VOTE | {n} voted for invalid target 9999");
            }
        }

        [Fact]
        public void Results_return_to_the_lobby_and_rounds_close_the_room()
        {
            var room = _rooms.Full.Result;
            Has(room.Host, "RESULT | round=1 winner=");
            Has(room.Host, "RESULT | round=2 winner=");
            // There must be exactly one return to the lobby per round.
            Assert.Equal(2, room.Host.LinesWith("PHASE | Result -> Lobby").Length);
            Has(room.Host, "Completed 2 rounds, closing room.");
            Has(room["B1"], "Disconnected: The host closed the room.");
            Has(room["B2"], "Disconnected: The host closed the room.");
        }

        [Fact]
        public void Every_process_of_every_room_exits_with_code_0()
        {
            foreach (var room in _rooms.All.Select(t => t.Result))
                Assert.True(room.ExitCodes.Values.All(c => c == 0), string.Join(", ", room.ExitCodes) + "\n" + room);
        }

        [Fact]
        public void A_dropped_client_reclaims_its_seat_and_role()
        {
            var room = _rooms.Leavers.Result;
            Has(room.Host, "LEAVE | B2 disconnected during Gameplay");
            Has(room.Host, "RECONNECT | B2 reclaimed seat (role kept: Citizen, participant True)");
            Has(room["B2"], "RECONNECT | role restored=True (before Citizen, after Citizen)");
        }

        [Fact]
        public void The_Liar_leaving_for_good_makes_citizens_win_after_the_grace()
        {
            var room = _rooms.Leavers.Result;
            Has(room["B1"], "Leaving mid-round for good");
            Has(room.Host, "LEAVE | B1 disconnected during Gameplay");
            Has(room.Host, "RESULT | round=1 winner=Citizens reason=LiarDisconnected liar=B1 ejected=none");
        }

        [Fact]
        public void Too_few_players_left_abort_the_round()
        {
            var host = _rooms.TooFew.Result.Host;
            Has(host, "LEAVE | B1 disconnected during Gameplay");
            Has(host, "RESULT | round=1 winner=None reason=NotEnoughPlayers liar=Host ejected=none");
            Has(host, "PHASE | Gameplay -> Result (ROUND ABORTED)");
        }

        [Fact]
        public void A_late_joiner_spectates_and_a_lobby_leaver_is_not_dealt_in()
        {
            var room = _rooms.TooFew.Result;
            // Matched as a pattern over the whole host log, because the client number is not
            // fixed.
            Assert.Matches(@"JOIN \| L \(client \d+\) joined as spectator\.", string.Join("\n", room.Host.Lines));
            Has(room["Q"], "QA | Leaving from the lobby");
            Has(room.Host, "LEAVE | Q disconnected during Lobby.");
            // Roles go to two players, so Q, who left from the lobby, is not among them.
            Has(room.Host, "ROLE | Assigned roles to 2 players");
        }

        [Fact]
        public void Stats_log_perf_lines_and_shots_are_written()
        {
            var host = _rooms.Full.Result.Host;
            // Requires at least ten perf lines, with the host log as the failure message.
            Assert.True(host.LinesWith("[QA] PERF | fps=").Length >= 10, host.ToString());
            var files = Directory.GetFiles(_rooms.Shots, "*.png").Select(Path.GetFileName).ToArray();
            // There must be one PNG per screenshot line, and at least one file per named phase,
            // matched by its file-name suffix.
            Assert.Equal(host.LinesWith("QA | Screenshot ").Length, files.Length);
            foreach (var phase in new[] { "Lobby", "Gameplay", "Result" }) Assert.Contains(files, f => f.EndsWith($"_{phase}.png"));
        }

        [Fact]
        public void A_room_code_lets_a_bot_join_and_an_unknown_code_fails()
        {
            var room = _rooms.Relay.Result;
            Has(room["B"], "NET | Connected as client 1");
            Has(room.Host, "JOIN | B (client 1) joined. Connected=2");
            // The bot given an unknown code logs a failed connect instead of joining.
            Has(room["Nobody"], "NET | Connect failed: Could not join that room code.");
        }
    }
}
