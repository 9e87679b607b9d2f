/*
 * Drives a player without a keyboard in automated runs, reading the match phase every frame and
 * acting by phase. It readies in the lobby, walks to task stations and holds interact during
 * gameplay, chats and asks to skip discussion, then votes. Per-phase flags and timers reset on
 * every phase change. Command-line switches add quitting, a simulated network drop followed by a
 * check that the role returned, and actions meant for the server to refuse. The drop state is
 * static, so it outlives this component and reaches the BotBrain attached to the player after
 * reconnecting.
 */
using System;
using System.Collections;
using LastLie.Audio;
using LastLie.Core;
using LastLie.Data;
using LastLie.Gameplay;
using LastLie.Map;
using LastLie.Networking;
using LastLie.Players;
using LastLie.UI;
using LastLie.Utilities;
using UnityEngine;

namespace LastLie.QA
{
    /// <summary>Test player that exercises tasks, chat, voting, and the reconnect flow on its own.</summary>
    public class BotBrain : MonoBehaviour
    {
        /// <summary>
        /// Set just before the simulated drop and cleared once VerifyReconnect reports. QaDirector
        /// reads it so that losing the connection during the test does not quit the instance.
        /// </summary>
        public static bool ExpectingDrop;
        /// <summary>
        /// Static, so at most one drop happens per process, even across new bot components.
        /// </summary>
        static bool _dropDone;
        static RoleType _roleBeforeDrop;
        static readonly string[] Lines =
        {
            "I was in the Generator Room the whole time.",
            "Someone was standing at the terminal doing nothing...",
            "Not me! I did my tasks.",
            "Who turned off the lights?",
            "I saw someone near the Workshop.",
            "Skip? I have no idea."
        };

        /// <summary>
        /// Starts at a cast value so the first Update takes the phase-change branch, provided no
        /// phase uses that value.
        /// </summary>
        MatchPhase _phase = (MatchPhase)255;
        readonly System.Random _rng = new System.Random();
        PlayerController _pc;
        PlayerInteractor _interactor;
        CharacterController _cc;
        float _phaseTime;
        float _nextAction;
        float _voteDelay;
        /// <summary>
        /// _chatted also serves as the once-only flag for the lobby actions.
        /// </summary>
        bool _chatted, _continued, _voted;
        bool _badTaskTried;
        int _badVoteStep;
        TaskStation _target;
        float _holdUntil;

        void Start()
        {
            _pc = GetComponent<PlayerController>();
            _interactor = GetComponent<PlayerInteractor>();
            _cc = GetComponent<CharacterController>();
            // Stand still until asked.
            _pc.BotMoveInput = Vector2.zero;
            // Set only when a drop happened earlier, so this bot checks the restored role.
            if (ExpectingDrop) StartCoroutine(VerifyReconnect());
        }

        // After the drop, the role must come back.
        IEnumerator VerifyReconnect()
        {
            float t = 0;
            // Waits at most 10 seconds of game time, until a role arrives or the match is back in
            // the lobby.
            while (t < 10f)
            {
                GameSession s0 = GameSession.Instance;
                if ((s0 != null && s0.Roles.LocalRole != RoleType.None) ||
                    (s0 != null && s0.Match.Current == MatchPhase.Lobby)) break;
                t += Time.deltaTime;
                yield return null;
            }
            GameSession s = GameSession.Instance;
            RoleType after = s != null ? s.Roles.LocalRole : RoleType.None;
            // Being in the lobby here means the round ended before the role came back, so that
            // case gets its own message instead of a role comparison.
            bool inRound = s != null && s.Match.Current != MatchPhase.Lobby;
            QaLog.Info("RECONNECT", inRound
                ? $"role restored={after == _roleBeforeDrop} (before {_roleBeforeDrop}, after {after})"
                : "round ended before reconnect completed");
            ExpectingDrop = false;
        }

        void Update()
        {
            GameSession s = GameSession.Instance;
            if (s == null || !s.IsSpawned) return;
            MatchPhase phase = s.Match.Current;
            if (phase != _phase)
            {
                _phase = phase;
                _phaseTime = 0;
                _chatted = _continued = _voted = false;
                _badTaskTried = false;
                _badVoteStep = 0;
                _target = null;
                // Voting starts 1 to 3 seconds into the phase, and the liar's first sabotage comes
                // 8 to 12 seconds in.
                _voteDelay = 1f + (float)_rng.NextDouble() * 2f;
                _nextAction = 8f + (float)_rng.NextDouble() * 4f;
                // A hold left over from the previous phase would otherwise keep interacting, and a
                // controller switched off for walking would stay off.
                ReleaseHold();
                _cc.enabled = true;
            }
            _phaseTime += Time.deltaTime;

            switch (phase)
            {
                case MatchPhase.Lobby:
                    if (CommandLineArgs.Has("-quitlobby"))
                    {
                        if (_phaseTime > 3f && !_chatted)
                        {
                            _chatted = true;
                            QaLog.Info("QA", "Leaving from the lobby");
                            QaDirector.QuitSoon(0);
                        }
                    }
                    else
                    {
                        if (CommandLineArgs.Has("-badvotes") && !s.IsServer && !_chatted && _phaseTime > 1f)
                        {
                            _chatted = true;
                            s.RequestStart();
                        }
                        // Stay ready so the host can start a full local test without anyone needing keyboards.
                        if (!s.IsServer && _phaseTime > 0.5f && s.TryGetLocal(out PlayerInfo info)
                            && !info.IsReady && _phaseTime % 1f < Time.deltaTime) s.RequestReady(true);
                    }
                    break;
                case MatchPhase.Gameplay:
                    Gameplay(s);
                    break;
                case MatchPhase.Discussion:
                    Discussion(s);
                    break;
                case MatchPhase.Voting:
                    Voting(s);
                    break;
            }
        }

        void Gameplay(GameSession s)
        {
            if (!s.LocalIsAlive) return;
            if (CommandLineArgs.Has("-quitmidround") && _phaseTime > 6f)
            {
                QaLog.Info("QA", "Leaving mid-round for good (no reconnect)");
                QaDirector.QuitSoon(0);
                return;
            }
            // Returns right after the drop, so that frame does nothing else.
            if (CommandLineArgs.Has("-droptest") && !_dropDone && _phaseTime > 6f)
            {
                _dropDone = true;
                ExpectingDrop = true;
                _roleBeforeDrop = s.Roles.LocalRole;
                QaLog.Info("QA", $"Simulating network drop (role {_roleBeforeDrop})");
                ConnectionService.Instance.SimulateDrop();
                QaDirector.ReconnectAfter(3);
                return;
            }
            // Deliberately wrong actions: completing a task out of turn, voting and chatting
            // mid-round, and sabotage by a non-liar. The server must refuse these.
            if (CommandLineArgs.Has("-badvotes") && !_badTaskTried && _phaseTime > 3f)
            {
                _badTaskTried = true;
                s.Tasks.RequestComplete("generator");
                s.Voting.CastSkip();
                s.Chat.Send("no chatting during the round");
                if (!s.Roles.LocalIsLiar) s.Sabotage.RequestSabotage(SabotageType.Lights);
            }
            // The liar acts now and then so others have something to react to.
            if (s.Roles.LocalIsLiar && _phaseTime > _nextAction)
            {
                // The next sabotage is 9 to 15 seconds later, with a random type from the
                // database.
                _nextAction = _phaseTime + 9f + (float)_rng.NextDouble() * 6f;
                SabotageDefinition[] defs = GameDatabase.Instance.sabotages;
                s.Sabotage.RequestSabotage(defs[_rng.Next(defs.Length)].type);
            }
            // Pick something to walk to if idle.
            if (_target == null)
            {
                _target = PickTarget(s);
                if (_target != null) QaLog.Info("BOT", $"Heading to {_target.stationKey}");
            }
            if (_target == null) return;

            Vector3 pos = transform.position;
            Vector3 goal = _target.Position;
            // Height is ignored, so distance and facing are measured on the floor plane.
            goal.y = pos.y;
            // The wider radius while holding stops a bot at the edge from flipping between walking
            // and holding: it stops walking at 1.6 but keeps holding out to 2.
            bool near = Vector3.Distance(pos, goal) <= (_interactor.BotHold ? 2f : 1.6f);
            if (!near)
            {
                // The character controller is off while walking so colliders do not block the way.
                // Released first so nothing completes by accident.
                ReleaseHold();
                if (_cc.enabled) _cc.enabled = false;
                float speed = GameDatabase.Config.walkSpeed;
                // Moves the transform directly at the configured walk speed.
                transform.position = Vector3.MoveTowards(pos, goal, speed * Time.deltaTime);
                Vector3 flat = goal - pos;
                // Turns only when the goal is more than 0.1 away, which avoids a zero look
                // direction.
                if (flat.sqrMagnitude > 0.01f) transform.rotation = Quaternion.LookRotation(flat);
                return;
            }
            if (!_cc.enabled) _cc.enabled = true;
            if (!_interactor.BotHold)
            {
                _interactor.BotHold = true;
                QaLog.Info("BOT", $"Holding at {_target.stationKey} (available={_target.IsAvailable}, " +
                                  $"current={(_interactor.Current as TaskStation)?.stationKey})");
                // Gives up after the station's hold time plus 1.5 seconds. A 3-second hold is
                // released at 4.5 seconds, and a new target is picked on the next frame.
                _holdUntil = Time.time + _target.HoldSeconds + 1.5f;
            }
            else if (Time.time > _holdUntil || !_target.IsAvailable)
            {
                ReleaseHold();
                _target = null;
            }
        }

        void ReleaseHold()
        {
            if (_interactor != null) _interactor.BotHold = false;
        }

        TaskStation PickTarget(GameSession s)
        {
            // Returns the station for the current step of the first unfinished task whose station
            // exists. Returns null when none is found, which leaves the bot standing.
            foreach (var t in s.Tasks.LocalTasks)
            {
                if (t.Done) continue;
                TaskStation st = TaskStation.Find(t.Def.steps[t.Step].stationKey);
                if (st != null) return st;
            }
            return null;
        }

        void Discussion(GameSession s)
        {
            // Chats once after 1 second and asks to skip discussion at 2.5 seconds.
            if (!_chatted && _phaseTime > 1f)
            {
                _chatted = true;
                s.Chat.Send(Lines[_rng.Next(Lines.Length)]);
            }
            if (!_continued && _phaseTime > 2.5f)
            {
                _continued = true;
                s.Voting.RequestSkipDiscussion();
            }
        }

        void Voting(GameSession s)
        {
            // Votes once per phase, after the random delay, and only while alive.
            if (_voted || _phaseTime < _voteDelay || !s.LocalIsAlive) return;
            ulong me = s.NetworkManager.LocalClientId;
            // These invalid votes go out before this bot's real vote.
            if (CommandLineArgs.Has("-badvotes") && _badVoteStep == 0)
            {
                _badVoteStep = 1;
                s.Voting.CastVote(me);        // self-vote, must be rejected
                s.Voting.CastVote(9999UL);    // unknown id, must be rejected
            }
            // Candidates are the living, connected players other than this bot.
            System.Collections.Generic.List<ulong> others = new System.Collections.Generic.List<ulong>();
            foreach (var p in s.Players)
                if (p.IsAlive && p.IsConnected && p.ClientId != me) others.Add(p.ClientId);
            // Set before any vote is sent, so every return path below still counts as having
            // voted.
            _voted = true;
            string herd = CommandLineArgs.Get("-herdvote", null);
            // -herdvote aims the vote at the living player with that name, and skips if none
            // matches or the name is the bot's own.
            if (herd != null)
            {
                foreach (var p in s.Players)
                {
                    if (p.Name.ToString() == herd && p.ClientId != me && p.IsAlive)
                    {
                        s.Voting.CastVote(p.ClientId);
                        return;
                    }
                }
                s.Voting.CastSkip();
                return;
            }
            // Skips one time in five, and always when nobody else is eligible.
            if (others.Count == 0 || _rng.NextDouble() < 0.2) s.Voting.CastSkip();
            else s.Voting.CastVote(others[_rng.Next(others.Count)]);

            // A second vote in the same round must be refused (one vote per player).
            if (CommandLineArgs.Has("-badvotes")) s.Voting.CastSkip();
        }
    }
}
