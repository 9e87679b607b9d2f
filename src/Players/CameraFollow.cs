/*
 * Places the camera each LateUpdate on an orbit around a smoothed focus point above the local
 * player. Look input adds to the yaw. Zoom moves a clamped target distance that the real distance
 * eases toward. The focus leads the player's flat velocity. With no target the focus drifts back
 * to idleFocus, and Shake adds a jitter that fades by itself.
 */
using LastLie.Core;
using UnityEngine;

namespace LastLie.Players
{
    /// <summary>
    /// Camera that follows the local player at a fixed pitch. Look input turns the yaw,
    /// zoom input changes the distance within a range.
    /// </summary>
    public class CameraFollow : MonoBehaviour
    {
        /// <summary>
        /// Cleared on destroy only if no newer camera has taken the slot.
        /// </summary>
        public static CameraFollow Instance { get; private set; }

        public float pitch = 55f;
        public float distance = 14f;
        public Vector2 distanceRange = new Vector2(8f, 20f);
        public float followSharpness = 10f;
        public Vector3 idleFocus = Vector3.zero;

        Transform _target;
        Vector3 _focus;
        Vector3 _lookAhead;
        Vector3 _lastTargetPos;
        float _shake;

        public float Yaw { get; private set; }
        float _distanceTarget;

        void Awake()
        {
            Instance = this;
            _focus = idleFocus;
            _distanceTarget = distance;
        }

        void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        /// <summary>Snap to a new anchor, so the camera does not sweep across the map.</summary>
        public void SetTarget(Transform target)
        {
            _target = target;
            if (target != null)
            {
                // Same 0.8 lift as in LateUpdate, and the look-ahead resets so the snap carries no
                // old lead.
                _focus = target.position + Vector3.up * 0.8f;
                _lastTargetPos = target.position;
                _lookAhead = Vector3.zero;
            }
        }

        public void Shake(float amount)
        {
            _shake = Mathf.Max(_shake, amount);
        }

        void LateUpdate()
        {
            if (_target == null && PlayerController.Local != null)
                SetTarget(PlayerController.Local.transform);

            float sens = SettingsService.Instance != null ? SettingsService.Instance.Data.mouseSensitivity : 1f;
            Yaw += GameInput.LookDelta.x * 2.5f * sens;
            // Each zoom unit moves the target by 1.5: from 14 with Zoom 1 it becomes 12.5, and it
            // stays within distanceRange.
            _distanceTarget = Mathf.Clamp(_distanceTarget - GameInput.Zoom * 1.5f, distanceRange.x, distanceRange.y);
            // 1 - exp(-k*dt) smooths at the same rate at any frame time. At 60 fps with k 8 this
            // closes about 12% of the gap per frame.
            distance = Mathf.Lerp(distance, _distanceTarget, 1f - Mathf.Exp(-8f * Time.deltaTime));

            // Lead the movement a little so the player can see where they are going.
            if (_target != null && Time.deltaTime > 0f)
            {
                Vector3 vel = (_target.position - _lastTargetPos) / Time.deltaTime;
                vel.y = 0f;
                _lastTargetPos = _target.position;
                // Leads by a quarter second of travel, capped at 1.6: moving at 8 per second asks
                // for 2 and gets 1.6.
                Vector3 want = Vector3.ClampMagnitude(vel * 0.25f, 1.6f);
                _lookAhead = Vector3.Lerp(_lookAhead, want, 1f - Mathf.Exp(-3f * Time.deltaTime));
            }

            Vector3 goal = _target != null ? _target.position + Vector3.up * 0.8f + _lookAhead : idleFocus;
            _focus = Vector3.Lerp(_focus, goal, 1f - Mathf.Exp(-followSharpness * Time.deltaTime));

            Quaternion rot = Quaternion.Euler(pitch, Yaw, 0f);
            // Backs off from the focus against the view direction, so the pitch puts the camera
            // above and behind it.
            Vector3 pos = _focus - rot * Vector3.forward * distance;
            if (_shake > 0.001f)
            {
                pos += Random.insideUnitSphere * _shake;
                // Fades at 1.5 per second, so a shake of 0.6 is gone in 0.4 seconds.
                _shake = Mathf.MoveTowards(_shake, 0f, Time.deltaTime * 1.5f);
            }
            transform.SetPositionAndRotation(pos, rot);
        }
    }
}
