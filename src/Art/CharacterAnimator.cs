/*
 * Drives a CharacterRig's bones each LateUpdate from the host-set Speed, Interacting and Pose,
 * plus emotes started by PlayEmote. Each frame it smooths the speed, advances a gait phase, raises
 * Footstep at half-cycle crossings and eases three overlay weights. It then builds a base gait
 * pose and blends the interaction, pose and emote overlays over it in that order, so later
 * overlays win where they touch the same fields. Apply eases the bones toward the result, and
 * Blink scales the eyes last. Awake caches the rig and the hips' rest position, which every later
 * frame relies on.
 */
using UnityEngine;

namespace LastLie.Art
{
    /// <summary>
    /// Layered procedural controller: a continuous sinusoidal gait whose amplitude eases with speed,
    /// plus ADDITIVE pose/interaction/emote overlays that fade in over it rather than snapping.
    /// Reads <see cref="Speed"/> (m/s) and state flags from the host.
    /// </summary>
    [RequireComponent(typeof(CharacterRig))]
    public class CharacterAnimator : MonoBehaviour
    {
        /// <summary>
        /// Distance covered per half gait cycle. At 2.5 m/s the phase advances 2.5/1.25·π = 2π
        /// rad/s, which is one full cycle and two footsteps per second.
        /// </summary>
        const float Stride = 1.25f;
        // Continuous phase keeps gait from snapping: amplitude eases with blended speed
        // instead of being zeroed instantly.
        CharacterRig _rig;
        Vector3 _hipsBase;
        float _phase, _speed;
        /// <summary>
        /// Overlay weights in 0..1. Each moves toward its target at a fixed rate per second, so
        /// overlays fade rather than snap.
        /// </summary>
        float _wInteract, _wPose, _wEmote;
        /// <summary>
        /// Holds only non-Normal poses, so during a fade back to Normal it still names the pose
        /// being left.
        /// </summary>
        CharacterPose _lastPose;
        Emote _emote; float _emoteStart, _emoteEnd;
        float _nextBlink, _blinkUntil;
        float _nextGlance, _glanceYaw, _glance;
        /// <summary>
        /// Random offset added to time-based motion so characters started together breathe and sway
        /// out of step.
        /// </summary>
        float _seed;

        public float Speed { get; set; }
        public bool Interacting { get; set; }
        public CharacterPose Pose { get; set; }
        public event System.Action<float> Footstep;

        void Awake()
        {
            // Random.value is in 0..1, so the seed is in 0..100 seconds of offset.
            _seed = Random.value * 100f;
            _rig = GetComponent<CharacterRig>();
            // Rest position captured once. Apply adds the hip bob to this instead of to the
            // current position, so the bob cannot drift.
            _hipsBase = _rig.hips.localPosition;
        }

        /// <summary>
        /// Replaces any running emote and restarts its clock. _wEmote is not reset, so an emote
        /// already faded in switches shape without fading out first.
        /// </summary>
        public void PlayEmote(Emote e, float duration = 2.2f) { _emote = e; _emoteStart = Time.time; _emoteEnd = Time.time + duration; }

        void LateUpdate()
        {
            float dt = Time.deltaTime;
            float t = Time.time + _seed;
            // Frame-rate independent smoothing: at 60 fps this closes about 15% of the gap per
            // frame.
            _speed = Mathf.Lerp(_speed, Speed, 1 - Mathf.Exp(-10 * dt));
            // Full gait amplitude is reached at 2.2 m/s. For example, 1.1 m/s gives amp 0.5.
            float amp = Mathf.Clamp01(_speed / 2.2f);                // 0 idle .. 1 walk
            // Running blend starts at 5.2 m/s and is complete at 7.7 m/s. For example, 6.45 m/s
            // gives 0.5.
            float run = Mathf.Clamp01((_speed - 5.2f) / 2.5f);        // 0 walk .. 1 run
            float s = Mathf.Sin(_phase);
            _phase += (_speed / Stride) * Mathf.PI * dt;
            // A footstep fires when the phase's sine changes sign during this frame, twice per
            // cycle. It fires only above amp 0.4 (about 0.88 m/s), and its argument rises from 0.5
            // at walk to 1 at full run.
            if (amp > 0.4f && Mathf.Sign(s) != Mathf.Sign(Mathf.Sin(_phase))) Footstep?.Invoke(Mathf.Lerp(0.5f, 1f, run));
            const float ease = 3f;                                    // slow, underplayed blend weights
            // Interaction shows only while nearly still (amp < 0.3, under 0.66 m/s) and takes 0.2
            // s to fade fully.
            _wInteract = Mathf.MoveTowards(_wInteract, Interacting && amp < 0.3f ? 1 : 0, dt * 5);
            // Switching straight to a different non-Normal pose restarts its fade from zero
            // instead of morphing one overlay into the other.
            if (Pose != _lastPose && Pose != CharacterPose.Normal) _wPose = 0;
            if (Pose != CharacterPose.Normal) _lastPose = Pose;
            _wPose = Mathf.MoveTowards(_wPose, Pose != CharacterPose.Normal ? 1 : 0, dt * ease);
            bool emoting = _emote != Emote.None && Time.time < _emoteEnd;
            _wEmote = Mathf.MoveTowards(_wEmote, emoting ? 1 : 0, dt * 6);
            // The emote is cleared only once its weight reaches zero, so the overlay keeps its
            // shape while fading out.
            if (!emoting && _wEmote <= 0) _emote = Emote.None;

            // ---- base gait: idle breathing or walk/run cycle ----
            float sPh = Mathf.Sin(_phase), cPh = Mathf.Cos(_phase);
            float swing = sPh * Mathf.Lerp(26f, 44f, run) * amp;
            float arm = sPh * Mathf.Lerp(22f, 55f, run) * amp;
            // Only the positive half of a shifted sine bends the knee, so each shin flexes during
            // one half of the cycle. kB is offset by π for the opposite leg.
            float kA = amp * Mathf.Lerp(18f, 60f, run) * Mathf.Max(0f, Mathf.Sin(_phase + 1.3f));
            float kB = amp * Mathf.Lerp(18f, 60f, run) * Mathf.Max(0f, Mathf.Sin(_phase + Mathf.PI + 1.3f));
            float breath = Mathf.Sin(t * 1.7f);

            // A new look-around target is picked every 2–5 s, within ±25° of yaw.
            if (Time.time > _nextGlance) { _nextGlance = Time.time + Random.Range(2f, 5f); _glanceYaw = Random.Range(-25f, 25f); }
            // Scaled by (1 - amp), so a walking character looks straight ahead.
            _glance = Mathf.Lerp(_glance, _glanceYaw * (1 - amp), dt * 3f);

            Pose3 p = default;
            // The absolute cosine makes the hips bob twice per cycle, once per step.
            p.hipsY = Mathf.Abs(cPh) * Mathf.Lerp(0.035f, 0.07f, run) * amp;
            p.hipsYaw = sPh * 6f * amp;
            p.spine = new Vector3(Mathf.Lerp(0f, 5f, amp) + 9f * run + breath * 1.2f * (1 - amp), -p.hipsYaw * 0.8f, 0f);
            p.head = new Vector3(-2f * amp + breath * 0.8f, _glance, 0f);
            p.armL = new Vector3(arm, 0f, -7f - (1 - amp) * breath * 1.5f);
            p.armR = new Vector3(-arm, 0f, 7f + (1 - amp) * breath * 1.5f);
            p.foreL = new Vector3(-12f - Mathf.Lerp(10f, 55f, run) * amp, 0f, 0f);
            p.foreR = p.foreL;
            p.thighL = new Vector3(-swing, 0f, 0f); p.thighR = new Vector3(swing, 0f, 0f);
            p.shinL = new Vector3(kA, 0f, 0f); p.shinR = new Vector3(kB, 0f, 0f);
            // A unit scale is the neutral mouth. Overlays change it for expressions.
            p.mouth = Vector3.one;

            // ---- additive overlays, each driven by easing weights and written as a full pose ----
            if (_wInteract > 0f)
            {
                // Each overlay starts as a copy of the current pose. Fields it does not overwrite,
                // here the legs and hips, lerp to themselves and keep the gait.
                Pose3 o = p;                                          // leaning in, reaching forward
                float reach = Mathf.Sin(t * 14f) * 6f;                // subtle work motion, not frantic
                o.spine = new Vector3(10f, 0f, 0f);
                o.head = new Vector3(14f, Mathf.Sin(t * 1.3f) * 6f, 0f);
                o.armL = new Vector3(-62f + reach, 0f, 12f);
                o.armR = new Vector3(-62f - reach, 0f, -12f);
                o.foreL = new Vector3(-38f - reach, 0f, 0f);
                o.foreR = new Vector3(-38f + reach, 0f, 0f);
                p = Pose3.Lerp(p, o, _wInteract);
            }
            if (_wPose > 0f)
            {
                Pose3 o = p;
                // While fading out to Normal, the last pose keeps driving the overlay so Victory
                // does not switch to the slump shape mid-fade.
                if (Pose == CharacterPose.Victory || (_lastPose == CharacterPose.Victory && Pose == CharacterPose.Normal))
                {
                    // The absolute sine repeats every π/5 ≈ 0.63 s and never drops below the base
                    // height.
                    float hop = Mathf.Abs(Mathf.Sin(t * 5f));        // gentle light hop, not an explosive jump
                    o.hipsY = hop * 0.22f;
                    o.spine = new Vector3(-6f, 0f, 0f);
                    o.head = new Vector3(-12f, 0f, Mathf.Sin(t * 5f) * 6f);
                    o.armL = new Vector3(0f, 0f, -150f + Mathf.Sin(t * 10f) * 10f);
                    o.armR = new Vector3(0f, 0f, 150f - Mathf.Sin(t * 10f) * 10f);
                    o.foreL = new Vector3(0f, 0f, -15f); o.foreR = new Vector3(0f, 0f, 15f);
                    o.thighL = new Vector3(-hop * 20f, 0f, 0f); o.thighR = new Vector3(-hop * 20f, 0f, 0f);
                    o.shinL = o.shinR = new Vector3(hop * 35f, 0f, 0f);
                    o.mouth = new Vector3(1.7f, 2.6f, 1f);
                }
                else
                {
                    // This branch covers every non-Victory pose, including the fade back to Normal
                    // after one.
                    float slump = Mathf.Sin(t * 1.1f);               // slow, slumped over
                    o.hipsY = -0.03f;
                    o.spine = new Vector3(24f, slump * 4f, 0f);
                    o.head = new Vector3(28f, slump * 8f, 0f);
                    o.armL = new Vector3(-12f, 0f, -2f); o.armR = new Vector3(-12f, 0f, 2f);
                    o.foreL = o.foreR = new Vector3(-8f, 0f, 0f);
                    o.mouth = new Vector3(0.7f, 0.8f, 1f);
                }
                p = Pose3.Lerp(p, o, _wPose);
            }
            if (_wEmote > 0f && _emote != Emote.None)
            {
                Pose3 o = p;
                // Measured from PlayEmote, so each emote's motion starts at phase zero.
                float et = Time.time - _emoteStart;
                switch (_emote)
                {
                    case Emote.Wave:
                        o.armR = new Vector3(0f, 0f, 150f);
                        o.foreR = new Vector3(0f, 0f, Mathf.Sin(et * 12f) * 28f);
                        o.head = new Vector3(-6f, 10f, -6f);
                        o.mouth = new Vector3(1.4f, 1.8f, 1f);
                        break;
                    case Emote.Cheer:
                        float hop = Mathf.Abs(Mathf.Sin(et * 8f));
                        o.armL = new Vector3(0f, 0f, -120f - hop * 40f);
                        o.armR = new Vector3(0f, 0f, 120f + hop * 40f);
                        o.hipsY = hop * 0.1f;
                        o.mouth = new Vector3(1.6f, 2.4f, 1f);
                        break;
                    case Emote.Shrug:
                        o.armL = new Vector3(-20f, 0f, -45f);
                        o.armR = new Vector3(-20f, 0f, 45f);
                        o.foreL = new Vector3(-85f, 0f, 0f); o.foreR = new Vector3(-85f, 0f, 0f);
                        o.head = new Vector3(0f, 0f, 14f);
                        break;
                }
                p = Pose3.Lerp(p, o, _wEmote);
            }

            Apply(p, dt);
            Blink();
        }

        void Apply(Pose3 p, float dt)
        {
            // Second smoothing stage at rate 18, about 26% per frame at 60 fps. It softens any
            // remaining jumps, such as the pose-weight reset.
            float k = 1 - Mathf.Exp(-18 * dt);
            _rig.hips.localPosition = Vector3.Lerp(_rig.hips.localPosition, _hipsBase + Vector3.up * p.hipsY, k);
            Rot(_rig.hips, new Vector3(0, p.hipsYaw, 0), k);
            Rot(_rig.spine, p.spine, k); Rot(_rig.head, p.head, k);
            Rot(_rig.upperArmL, p.armL, k); Rot(_rig.upperArmR, p.armR, k);
            Rot(_rig.forearmL, p.foreL, k); Rot(_rig.forearmR, p.foreR, k);
            Rot(_rig.thighL, p.thighL, k); Rot(_rig.thighR, p.thighR, k);
            Rot(_rig.shinL, p.shinL, k); Rot(_rig.shinR, p.shinR, k);
            // The foot counter-rotates by 70% of the combined thigh and shin pitch, partly
            // cancelling the leg's angle.
            Rot(_rig.footL, new Vector3(-(p.thighL.x + p.shinL.x) * 0.7f, 0, 0), k);
            Rot(_rig.footR, new Vector3(-(p.thighR.x + p.shinR.x) * 0.7f, 0, 0), k);
            if (_rig.mouth != null) _rig.mouth.localScale = Vector3.Lerp(_rig.mouth.localScale, p.mouth, k);
            // Chest breathing uses the same 1.7 rate and seed as the breath term, ±1.2% in height.
            // It is written directly, without smoothing.
            if (_rig.chest != null) { float b = 1f + Mathf.Sin((Time.time + _seed) * 1.7f * 1f) * 0.012f; _rig.chest.localScale = new Vector3(1, b, 1); }
        }

        /// <summary>
        /// A full set of bone targets. Lerp blends every field, so an overlay's weight applies
        /// evenly to all of them.
        /// </summary>
        struct Pose3
        {
            public float hipsY, hipsYaw;
            public Vector3 spine, head, armL, armR, foreL, foreR, thighL, thighR, shinL, shinR, mouth;
            public static Pose3 Lerp(Pose3 a, Pose3 b, float w) => new Pose3 {
                hipsY = Mathf.Lerp(a.hipsY, b.hipsY, w), hipsYaw = Mathf.Lerp(a.hipsYaw, b.hipsYaw, w),
                spine = Vector3.Lerp(a.spine, b.spine, w), head = Vector3.Lerp(a.head, b.head, w),
                armL = Vector3.Lerp(a.armL, b.armL, w), armR = Vector3.Lerp(a.armR, b.armR, w),
                foreL = Vector3.Lerp(a.foreL, b.foreL, w), foreR = Vector3.Lerp(a.foreR, b.foreR, w),
                thighL = Vector3.Lerp(a.thighL, b.thighL, w), thighR = Vector3.Lerp(a.thighR, b.thighR, w),
                shinL = Vector3.Lerp(a.shinL, b.shinL, w), shinR = Vector3.Lerp(a.shinR, b.shinR, w),
                mouth = Vector3.Lerp(a.mouth, b.mouth, w)
            };
        }

        /// <summary>
        /// Missing bones are skipped. The slerp by k moves each bone only part of the way toward
        /// its target each frame.
        /// </summary>
        static void Rot(Transform t, Vector3 euler, float k) { if (t != null) t.localRotation = Quaternion.Slerp(t.localRotation, Quaternion.Euler(euler), k); }

        void Blink()
        {
            // The whole blink is skipped when the rig has no left eye.
            if (_rig.eyeL == null) return;
            // Each blink lasts 0.12 s, and the next is scheduled 2.2–5 s later.
            if (Time.time > _nextBlink) { _blinkUntil = Time.time + 0.12f; _nextBlink = Time.time + Random.Range(2.2f, 5f); }
            // Eye height is 0.1 during a blink, 0.6 in the Defeat pose, and 1 otherwise.
            float s = Time.time < _blinkUntil ? 0.1f : Pose == CharacterPose.Defeat ? 0.6f : 1f;
            var v = new Vector3(1, s, 1);
            // Moves 60% of the way each frame, so closing and opening take a few frames.
            _rig.eyeL.localScale = Vector3.Lerp(_rig.eyeL.localScale, v, 0.6f);
            // The right eye copies the left, keeping both in sync.
            _rig.eyeR.localScale = _rig.eyeL.localScale;
        }
    }
}
