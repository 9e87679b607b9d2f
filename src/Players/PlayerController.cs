/*
 * Drives a player whose movement is owned by its client. On spawn it joins a shared list; on the
 * owning client it also becomes Local, creates a sprint ability, rebuilds its ability list
 * whenever the local role changes, and points the camera at itself. Each frame, every instance
 * measures its horizontal speed from its change in position. Only the owner reads input, fires
 * abilities, moves through the CharacterController relative to the camera's yaw, syncs the
 * interacting flag, sends emotes and recovers from falls below the map. Bot code can replace
 * player movement through BotMoveInput, and the server moves players through an owner-targeted
 * teleport RPC.
 */
using System.Collections.Generic;
using LastLie.Art;
using LastLie.Data;
using LastLie.Events;
using LastLie.Gameplay;
using LastLie.Map;
using LastLie.Roles;
using Unity.Netcode;
using UnityEngine;

namespace LastLie.Players
{
    [RequireComponent(typeof(CharacterController))]
    public partial class PlayerController : NetworkBehaviour
    {
        /// <summary>
        /// Set only for the owning client's instance and cleared when that instance despawns.
        /// </summary>
        public static PlayerController Local { get; private set; }
        /// <summary>
        /// Holds every spawned player instance, owned or remote; entries are removed in
        /// OnNetworkDespawn.
        /// </summary>
        public static readonly List<PlayerController> All = new List<PlayerController>();

        /// <summary>
        /// After a rebuild, index 0 holds Sprint and any sabotage abilities follow it. This list is
        /// filled only on the owning client.
        /// </summary>
        public readonly List<Ability> Abilities = new List<Ability>();
        /// <summary>
        /// Only the owner writes this flag and everyone can read it; PlayerVisual passes it to the
        /// animator.
        /// </summary>
        public readonly NetworkVariable<bool> IsInteracting = new NetworkVariable<bool>(false, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);

        private CharacterController _cc;
        private LastLie.Networking.ClientNetworkTransform _netTransform;
        private PlayerInteractor _interactor;
        private Vector3 _velocity;
        private float _verticalVelocity;

        private const float Acceleration = 45f;
        private const float Gravity = -25f;
        private const float TurnSpeed = 14f;

        public SprintAbility Sprint { get; private set; }
        public event System.Action<Emote> EmotePlayed;
        /// <summary>
        /// When set, replaces keyboard movement and turns off input-driven sprint and abilities.
        /// </summary>
        public Vector2? BotMoveInput { get; set; }
        /// <summary>
        /// Derived from position change between frames, so it also works for remote players whose
        /// transform is moved by the network.
        /// </summary>
        public float PlanarSpeed { get; private set; }
        private float _nextEmoteAt;
        private Vector3 _lastPosition;

        private void Awake()
        {
            _cc = GetComponent<CharacterController>();
            _netTransform = GetComponent<LastLie.Networking.ClientNetworkTransform>();
            _interactor = GetComponent<PlayerInteractor>();
        }

        public override void OnNetworkSpawn()
        {
            All.Add(this);
            _lastPosition = transform.position;

            if (IsOwner)
            {
                Local = this;
                var cfg = GameDatabase.Config;
                // Sprint must exist before RebuildAbilities runs, because that method puts it at
                // index 0.
                Sprint = new SprintAbility(cfg.sprintDuration, cfg.sprintCooldown);
                RoleService.LocalRoleChanged += RebuildAbilities;
                // Without a session the role falls back to None, which leaves only Sprint.
                RebuildAbilities(GameSession.Instance != null ? GameSession.Instance.Roles.LocalRole : RoleType.None);

                if (CameraFollow.Instance != null)
                {
                    CameraFollow.Instance.SetTarget(transform);
                }
            }
        }

        public override void OnNetworkDespawn()
        {
            All.Remove(this);
            if (IsOwner)
            {
                RoleService.LocalRoleChanged -= RebuildAbilities;
            }

            if (Local == this)
            {
                Local = null;
            }
        }

        /// <summary>
        /// Clears and refills the list. A Liar gets one SabotageAbility per configured sabotage,
        /// built with its array index; every other role gets only Sprint.
        /// </summary>
        private void RebuildAbilities(RoleType role)
        {
            Abilities.Clear();
            Abilities.Add(Sprint);
            if (role == RoleType.Liar)
            {
                var list = GameDatabase.Instance.sabotages;
                for (int i = 0; i < list.Length; i++)
                {
                    Abilities.Add(new SabotageAbility(list[i], i));
                }
            }
        }

        public bool IsAlive
        {
            get
            {
                var session = GameSession.Instance;
                // Counts as alive when there is no session or no record for this owner; only a
                // record marked not alive returns false.
                return session == null || !session.TryGetPlayer(OwnerClientId, out var info) || info.IsAlive;
            }
        }

        private static bool PhaseAllowsMovement(MatchPhase phase)
        {
            return phase == MatchPhase.Lobby
                || phase == MatchPhase.Gameplay
                || phase == MatchPhase.Result
                || phase == MatchPhase.Starting;
        }

        private void Update()
        {
            // This runs on every instance before the owner check. For example, moving 0.1 units
            // during a 0.02 s frame gives 5 units per second.
            var delta = transform.position - _lastPosition;
            delta.y = 0f;
            PlanarSpeed = Time.deltaTime > 0f ? delta.magnitude / Time.deltaTime : 0f;
            _lastPosition = transform.position;

            if (!IsOwner || !IsSpawned)
            {
                return;
            }

            var session = GameSession.Instance;
            var phase = session != null ? session.Match.Current : MatchPhase.Lobby;
            // Holding an interaction freezes movement even in phases that allow it.
            bool canMove = PhaseAllowsMovement(phase) && (_interactor == null || !_interactor.IsHolding);

            HandleAbilities(phase);
            Move(canMove);

            bool interacting = _interactor != null && _interactor.IsHolding;
            // Writing only on change keeps the network variable from being marked dirty every
            // frame.
            if (IsInteracting.Value != interacting)
            {
                IsInteracting.Value = interacting;
            }

            int emote = GameInput.EmotePressed();
            // Emotes have a 2.5 s cooldown and are blocked during voting. Input index 0 maps to
            // Emote value 1, so the enum's zero value is never sent from here.
            if (emote >= 0 && Time.time >= _nextEmoteAt && phase != MatchPhase.Voting)
            {
                _nextEmoteAt = Time.time + 2.5f;
                EmoteRpc((Emote)(emote + 1));
            }

            // Falling below y = -15 moves the player to spawn point 0 with yaw 0.
            if (transform.position.y < -15f)
            {
                var safe = SpawnPoint.GetSpawn(0);
                SetPositionLocal(safe.position, 0f);
            }
        }

        private void HandleAbilities(MatchPhase phase)
        {
            // Bots skip all input-driven abilities.
            if (BotMoveInput.HasValue) { return; }
            if (GameInput.SprintPressed)
            {
                Sprint.Activate();
            }

            // Sprint works in any phase; other abilities work only during Gameplay while the
            // player is alive.
            if (phase != MatchPhase.Gameplay || !IsAlive) { return; }
            // Ability i uses input slot i-1, so the first sabotage sits on key 1 or d-pad up.
            // Abilities past the four input slots never fire.
            for (int i = 1; i < Abilities.Count; i++)
            {
                if (GameInput.AbilityPressed(i - 1))
                {
                    Abilities[i].Activate();
                }
            }
        }

        private void Move(bool canMove)
        {
            if (!_cc.enabled)
            {
                return;
            }

            Vector2 input = canMove ? (BotMoveInput ?? GameInput.Move) : Vector2.zero;
            float yaw = CameraFollow.Instance != null ? CameraFollow.Instance.Yaw : 0f;
            // Input is rotated by the camera's yaw, so forward moves away from the camera. For
            // example, yaw 90 turns input (0,1) into world +X.
            Vector3 wish = Quaternion.Euler(0f, yaw, 0f) * new Vector3(input.x, 0f, input.y);

            // Speed multipliers stack: walk speed times the sprint multiplier, times the event
            // multiplier, times 1.2 for dead players.
            float speed = GameDatabase.Config.walkSpeed;
            if (Sprint.IsActive)
            {
                speed *= GameDatabase.Config.sprintMultiplier;
            }
            if (EventService.Instance != null)
            {
                speed *= EventService.Instance.SpeedMultiplier.Value;
            }
            if (!IsAlive) { speed *= 1.2f; }

            // Velocity changes by at most 45 units per second each second, so going from rest to a
            // speed of 5 takes about 0.11 s.
            _velocity = Vector3.MoveTowards(_velocity, wish * speed, Acceleration * Time.deltaTime);
            // Grounded players get a constant -2 downward speed, while airborne players accumulate
            // -25 units/s² of gravity.
            _verticalVelocity = _cc.isGrounded ? -2f : _verticalVelocity + Gravity * Time.deltaTime;

            _cc.Move((_velocity + Vector3.up * _verticalVelocity) * Time.deltaTime);

            // Turning is skipped for near-zero input, so the player keeps its last facing.
            if (wish.sqrMagnitude > 0.01f)
            {
                transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(wish), TurnSpeed * Time.deltaTime);
            }
        }

        [Rpc(SendTo.Owner)]
        public void TeleportRpc(Vector3 position, float yaw, RpcParams rpcParams = default)
        {
            // Calls from any sender other than the server are ignored.
            if (rpcParams.Receive.SenderClientId != NetworkManager.ServerClientId) return;
            SetPositionLocal(position, yaw);
        }

        /// <summary>
        /// Disables the CharacterController while the transform is set directly, so the new
        /// position takes effect. Resetting velocity afterwards means no momentum carries through
        /// the teleport.
        /// </summary>
        private void SetPositionLocal(Vector3 position, float yaw)
        {
            var rotation = Quaternion.Euler(0f, yaw, 0f);
            _cc.enabled = false;
            transform.SetPositionAndRotation(position, rotation);

            // When this instance may commit the network transform, it is teleported too, so remote
            // copies jump to the new position instead of interpolating to it.
            if (_netTransform != null && _netTransform.CanCommitToTransform)
            {
                _netTransform.Teleport(position, rotation, transform.localScale);
            }

            _cc.enabled = true;
            _velocity = Vector3.zero;
        }
    }
}
