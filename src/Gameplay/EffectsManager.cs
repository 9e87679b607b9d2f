/*
 * Spawns purely visual particle effects and plays sounds and camera shakes in response to task,
 * sabotage, event and match-phase notifications. Awake builds two reusable emit-only particle
 * systems as children: one for spherical bursts and one for flat expanding rings. Every effect
 * goes through Burst and Ring, which share these two systems. Start attaches a looping 3D hum to
 * the generator station when both the station and the clip exist. Handlers are attached to static
 * events in OnEnable and detached in OnDisable, and Update adds a throttled spark stream while the
 * local player holds a task.
 */
using LastLie.Audio;
using LastLie.Data;
using LastLie.Events;
using LastLie.Map;
using LastLie.Players;
using LastLie.Sabotage;
using LastLie.Tasks;
using UnityEngine;

namespace LastLie.Gameplay
{
    /// <summary>
    /// Lightweight local FX: task sparkles, completion bursts, and short camera shakes tied to
    /// sabotages / game events. Purely cosmetic: gameplay state is untouched.
    /// </summary>
    public class EffectsManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake with the last awakened instance winning, so other code can reach Burst and
        /// Ring through it.
        /// </summary>
        public static EffectsManager Instance { get; private set; }

        ParticleSystem _burst;
        ParticleSystem _ring;
        /// <summary>
        /// Time.time before which Update emits no further sparks.
        /// </summary>
        float _nextSparkle;

        void Awake()
        {
            Instance = this;
            // Both systems must exist before any handler or Update call uses them; Burst and Ring
            // silently do nothing while their system is null.
            _burst = CreateBurstSystem();
            _ring = CreateRingSystem();
        }

        void Start()
        {
            // Looping hum at the generator.
            TaskStation gen = TaskStation.Find("generator");
            AudioClip hum = AudioManager.Hum;
            if (gen != null && hum != null)
            {
                var src = gen.gameObject.AddComponent<AudioSource>();
                src.clip = hum;
                src.loop = true;
                // Fully 3D with linear rolloff: full volume within 2 units of the station, fading
                // to silence at 14.
                src.spatialBlend = 1f;
                src.rolloffMode = AudioRolloffMode.Linear;
                src.minDistance = 2f;
                src.maxDistance = 14f;
                src.volume = 0.35f;
                src.Play();
            }
        }

        void Update()
        {
            // While holding a task, a gentle spark stream at the task's station.
            PlayerController local = PlayerController.Local;
            // The cheap checks come first, so the component lookup below only runs once the
            // throttle has expired.
            if (local == null || Time.time < _nextSparkle) return;
            PlayerInteractor interactor = local.GetComponent<PlayerInteractor>();
            if (interactor == null || !interactor.IsHolding || interactor.Current == null) return;
            // A 0.12 s gap gives about eight 3-particle puffs per second, placed 1.1 units above
            // the held station.
            _nextSparkle = Time.time + 0.12f;
            Vector3 p = interactor.Current.Position + Vector3.up * 1.1f;
            Burst(p, new Color(0.45f, 0.7f, 1f), 3);
        }

        ParticleSystem CreateRingSystem()
        {
            var go = new GameObject("RingFX");
            go.transform.SetParent(transform, false);
            // The circle shape lies in the object's local XY plane; tilting 90 degrees about X
            // lays it on the floor so particles spread outward horizontally.
            go.transform.rotation = Quaternion.Euler(90f, 0f, 0f); // flat, horizontal
            var ps = go.AddComponent<ParticleSystem>();
            // Cleared immediately so nothing plays from the default setup; particles come only
            // from explicit Emit calls, with rateOverTime also zero.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            var main = ps.main;
            main.playOnAwake = false;
            main.loop = false;
            main.startLifetime = 0.55f;
            // With no gravity, 5 units/s for 0.55 s carries each particle about 2.75 units beyond
            // the 0.3 radius before it vanishes.
            main.startSpeed = 5f;
            main.startSize = 0.16f;
            main.maxParticles = 200;
            // World space keeps already emitted rings in place when the next Ring call moves this
            // object.
            main.simulationSpace = ParticleSystemSimulationSpace.World;

            var em = ps.emission;
            em.rateOverTime = 0f;

            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Circle;
            shape.radius = 0.3f;
            // A thickness of 0 spawns every particle on the circle's edge rather than inside it.
            shape.radiusThickness = 0f; // hollow ring

            var col = ps.colorOverLifetime;
            col.enabled = true;
            var g = new Gradient();
            // White colour keys leave the start colour unchanged while alpha drops from 1 to 0, so
            // each particle fades out over its lifetime.
            g.SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) });
            col.color = g;

            go.GetComponent<ParticleSystemRenderer>().sharedMaterial =
                Resources.Load<Material>("Materials/M_Particle");
            return ps;
        }

        /// <summary>Expanding glow ring on the floor (task completion / meeting call).</summary>
        public void Ring(Vector3 position, Color color, int count = 60)
        {
            if (_ring == null) return;
            _ring.transform.position = position + Vector3.up * 0.15f;
            var main = _ring.main;
            // Emit(count) takes its colour from the main module, so the colour is set on the
            // shared system before each emission and stays until the next Ring call.
            main.startColor = color;
            _ring.Emit(count);
        }

        void OnEnable()
        {
            TaskService.LocalStepFeedback += OnStepFeedback;
            SabotageService.Announced += OnSabotage;
            EventService.EventStarted += OnEvent;
            MatchStateMachine.PhaseChanged += OnPhase;
        }

        /// <summary>
        /// The events are static, so handlers must be removed here; otherwise a disabled or
        /// destroyed manager would keep receiving them.
        /// </summary>
        void OnDisable()
        {
            TaskService.LocalStepFeedback -= OnStepFeedback;
            SabotageService.Announced -= OnSabotage;
            EventService.EventStarted -= OnEvent;
            MatchStateMachine.PhaseChanged -= OnPhase;
        }

        ParticleSystem CreateBurstSystem()
        {
            var go = new GameObject("BurstFX");
            go.transform.SetParent(transform, false);
            var ps = go.AddComponent<ParticleSystem>();
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            var main = ps.main;
            main.playOnAwake = false;
            main.loop = false;
            // Random per-particle ranges: 0.5 to 0.9 s lifetime, 2 to 5 units/s speed and 0.08 to
            // 0.2 size, with gravity pulling the sparks down.
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.5f, 0.9f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(2f, 5f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.08f, 0.2f);
            main.gravityModifier = 0.6f;
            main.maxParticles = 300;
            main.simulationSpace = ParticleSystemSimulationSpace.World;

            var em = ps.emission;
            em.rateOverTime = 0f; // Burst-only via Emit.

            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius = 0.3f;

            var col = ps.colorOverLifetime;
            col.enabled = true;
            var g = new Gradient();
            g.SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) });
            col.color = g;

            go.GetComponent<ParticleSystemRenderer>().sharedMaterial =
                Resources.Load<Material>("Materials/M_Particle");
            return ps;
        }

        public void Burst(Vector3 position, Color color, int count = 30)
        {
            if (_burst == null) return;
            // applyShapeToPosition spreads particles over the 0.3-radius sphere around the given
            // position instead of stacking them on one point; colour is passed per emission, so
            // overlapping bursts can differ.
            var emit = new ParticleSystem.EmitParams { position = position, startColor = color, applyShapeToPosition = true };
            _burst.Emit(emit, count);
        }

        void OnStepFeedback(string stationKey, StepResult result, int coins)
        {
            // The position falls back from one unit above the station, to one unit above the local
            // player, to the world origin when neither is found.
            TaskStation st = TaskStation.Find(stationKey);
            Vector3 p = st != null ? st.Position + Vector3.up
                : (PlayerController.Local != null ? PlayerController.Local.transform.position + Vector3.up : Vector3.zero);
            // Any result other than these three cases produces no effect.
            switch (result)
            {
                case StepResult.TaskDone: Burst(p, new Color(0.45f, 1f, 0.6f), 45);
                    // The ring sits at the station's base point rather than the raised burst
                    // point, unless the station was not found.
                    Ring(st != null ? st.Position : p, new Color(0.4f, 0.7f, 1f), 60);
                    AudioManager.Play(Sfx.TaskComplete); break;
                case StepResult.Step: Burst(p, new Color(0.4f, 0.8f, 1f), 15);
                    AudioManager.Play(Sfx.TaskStep, 0.05f); break;
                case StepResult.Glitched: Burst(p, new Color(1f, 0.3f, 0.35f), 25);
                    AudioManager.Play(Sfx.TaskFail);
                    CameraFollow.Instance?.Shake(0.15f); break;
            }
        }

        void OnSabotage(SabotageType type)
        {
            // Blackout plays the alarm and every other sabotage type plays the generic sabotage
            // sound; all of them shake the camera equally.
            AudioManager.Play(type == SabotageType.Blackout ? Sfx.Alarm : Sfx.Sabotage);
            CameraFollow.Instance?.Shake(0.25f);
        }

        void OnEvent(GameEventDefinition def)
        {
            AudioManager.Play(Sfx.EventStart);
            CameraFollow.Instance?.Shake(0.1f);
        }

        void OnPhase(MatchPhase phase)
        {
            // Only the Discussion phase reacts, and its 120-particle ring is always centred on the
            // world origin.
            if (phase == MatchPhase.Discussion)
            {
                AudioManager.Play(Sfx.Meeting);
                CameraFollow.Instance?.Shake(0.3f);
                Ring(Vector3.zero, new Color(1f, 0.7f, 0.25f), 120);
            }
        }
    }
}
