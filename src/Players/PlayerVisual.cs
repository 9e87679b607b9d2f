/*
 * Shows each player's appearance based on the session's record for that player. Every frame,
 * LateUpdate switches to ghost materials when the player dies and reapplies color, look and name
 * when they change. It also hides dead players from living viewers and passes speed, the
 * interaction flag and the pose to the animator. The controller's emote event and the animator's
 * footstep event are subscribed only between network spawn and despawn. Name tags face the main
 * camera; during lights-out or blackout they appear only for players near the local player.
 */
using LastLie.Art;
using LastLie.Audio;
using LastLie.Data;
using LastLie.Gameplay;
using LastLie.Sabotage;
using LastLie.UI;
using LastLie.Utilities;
using TMPro;
using Unity.Netcode;
using UnityEngine;

namespace LastLie.Players
{
    public class PlayerVisual : NetworkBehaviour
    {
        public CharacterRig rig;
        public CharacterAnimator animator;
        public TextMeshPro nameTag;
        public Material ghostMaterial;

        private PlayerController _controller;
        private CharacterController _cc;
        private Renderer[] _renderers;
        /// <summary>
        /// Holds the shared material of each renderer, captured in Awake by index, so SetGhost can
        /// restore them.
        /// </summary>
        private Material[] _originalMaterials;
        private bool _ghost;
        private bool _visible = true;
        /// <summary>
        /// Starts at -1 and is reset to -1 by SetGhost, so the next LateUpdate reapplies identity
        /// for any non-negative color index.
        /// </summary>
        private int _lastColor = -1;
        private Appearance _lastLook;
        private string _lastName;

        private void Awake()
        {
            _controller = GetComponent<PlayerController>();
            _cc = GetComponent<CharacterController>();
            _renderers = rig.model.GetComponentsInChildren<Renderer>(true);
            _originalMaterials = new Material[_renderers.Length];
            for (int i = 0; i < _renderers.Length; i++)
            {
                _originalMaterials[i] = _renderers[i].sharedMaterial;
            }

            if (nameTag != null)
            {
                nameTag.textPreprocessor = ArabicShaper.Instance;
            }
        }

        public override void OnNetworkSpawn()
        {
            _controller.EmotePlayed += OnEmote;
            animator.Footstep += OnFootstep;
        }

        public override void OnNetworkDespawn()
        {
            _controller.EmotePlayed -= OnEmote;
            animator.Footstep -= OnFootstep;
        }

        private void OnFootstep(float strength)
        {
            if (!_visible || _ghost) { return; }
            // Your own footsteps play at 0.5 times the step strength and other players' at 0.7.
            // Hidden players and ghosts make no sound.
            AudioManager.PlayAt(Sfx.Step, transform.position, (IsOwner ? 0.5f : 0.7f) * strength);
        }

        private void OnEmote(Emote e)
        {
            animator.PlayEmote(e, 2.2f);
        }

        private void LateUpdate()
        {
            var session = GameSession.Instance;
            if (session == null || !IsSpawned) { return; }

            bool hasInfo = session.TryGetPlayer(OwnerClientId, out var info);
            // A player with no session record counts as alive.
            bool ghost = hasInfo && !info.IsAlive;
            if (ghost != _ghost)
            {
                SetGhost(ghost);
            }

            if (hasInfo && (info.ColorIndex != _lastColor || !info.Look.Equals(_lastLook) || info.Name.ToString() != _lastName))
            {
                ApplyIdentity(info);
            }

            // Ghosts are visible to themselves and to dead viewers; living viewers see only living
            // players.
            bool visible = !ghost || !session.LocalIsAlive || IsOwner;
            if (visible != _visible)
            {
                _visible = visible;
                for (int i = 0; i < _renderers.Length; i++)
                {
                    _renderers[i].enabled = visible;
                }
            }

            // Remote ghosts have their CharacterController turned off, so they do not collide. The
            // owner's stays on because PlayerController.Move returns early without it.
            if (!IsOwner && _cc != null)
            {
                _cc.enabled = !ghost;
            }

            animator.Speed = _controller.PlanarSpeed;
            animator.Interacting = _controller.IsInteracting.Value;
            animator.Pose = ResolvePose(session, hasInfo ? info : default);

            // Ghosts bob between 0.17 and 0.33 units above the rig origin, at about 0.32 cycles
            // per second.
            rig.model.localPosition = ghost ? Vector3.up * (0.25f + Mathf.Sin(Time.time * 2f) * 0.08f) : Vector3.zero;
            UpdateNameTag(visible);
        }

        private CharacterPose ResolvePose(GameSession session, PlayerInfo info)
        {
            // Victory and defeat poses apply only during the Result phase, only to connected
            // players, and only when the last result belongs to the current round.
            if (session.Match.Current != MatchPhase.Result || !info.IsConnected)
            {
                return CharacterPose.Normal;
            }

            var r = session.Match.LastResult.Value;
            if (r.Winner == Winner.None || r.RoundNumber != session.Match.Round.Value) { return CharacterPose.Normal; }
            bool isLiar = OwnerClientId == r.LiarClientId;
            // A player wins when the liar wins and they are the liar, or when the other side wins
            // and they are not. For example, Winner.Liar with a non-liar owner gives Defeat.
            bool won = (r.Winner == Winner.Liar) ? isLiar : !isLiar;
            return won ? CharacterPose.Victory : CharacterPose.Defeat;
        }

        private void ApplyIdentity(PlayerInfo info)
        {
            _lastColor = info.ColorIndex;
            _lastLook = info.Look;
            _lastName = info.Name.ToString();

            var color = PlayerColors.Get(info.ColorIndex);
            // Passes 0.35 for ghosts and 1 otherwise. SetGhost runs earlier in the same
            // LateUpdate, so _ghost is already current here.
            rig.ApplyAppearance(info.Look, color, _ghost ? 0.35f : 1f);

            if (nameTag != null)
            {
                nameTag.text = _lastName;
                // The tag color sits 60% of the way from the player's color to white.
                nameTag.color = Color.Lerp(color, Color.white, 0.6f);
            }
        }

        private void SetGhost(bool ghost)
        {
            _ghost = ghost;
            for (int i = 0; i < _renderers.Length; i++)
            {
                _renderers[i].sharedMaterial = ghost && ghostMaterial != null ? ghostMaterial : _originalMaterials[i];
            }

            // Forces ApplyIdentity to run again later in this LateUpdate, so the appearance is
            // reapplied with the new ghost state.
            _lastColor = -1;
        }

        private void UpdateNameTag(bool visible)
        {
            if (nameTag == null)
            {
                return;
            }

            var cam = Camera.main;
            if (visible)
            {
                var sab = SabotageService.Instance;
                if (sab != null && (sab.LightsOut || sab.Blackout))
                {
                    // hidden until sighted
                    if (PlayerController.Local != null && !IsOwner)
                    {
                        // Liars see tags from twice as far: 10 versus 5 units under lights-out,
                        // and 7 versus 3.5 under blackout. Blackout takes precedence when both are
                        // active.
                        float revealRange = sab.Blackout ? (GameSession.Instance.Roles.LocalIsLiar ? 7f : 3.5f) : (GameSession.Instance.Roles.LocalIsLiar ? 10f : 5f);
                        visible = Vector3.Distance(PlayerController.Local.transform.position, transform.position) < revealRange;
                    }
                }
            }

            if (nameTag.enabled != visible)
            {
                nameTag.enabled = visible;
            }

            if (visible && cam != null)
            {
                // Copying the camera's rotation keeps the text parallel to the screen, rather than
                // turned toward the camera's position.
                nameTag.transform.rotation = cam.transform.rotation;
            }
        }
    }
}
