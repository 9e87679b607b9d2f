/*
 * Plays the game's sound effects from clips that ProceduralAudio synthesizes at startup, and loops
 * an ambient track as music. Awake creates ten 2D sources, twelve positional child sources and one
 * music source, then builds the cue table. Start hooks settings changes and starts the music.
 * Callers use the static Play and PlayAt, which do nothing until an instance has woken. In batch
 * mode no clips are built, so both entry points find nothing to play.
 */
using System.Collections.Generic;
using LastLie.Core;
using UnityEngine;

namespace LastLie.Audio
{
    public class AudioManager : MonoBehaviour
    {
        /// <summary>
        /// Each Awake sets this, so the last instance to wake is the one the static methods use.
        /// </summary>
        public static AudioManager Instance { get; private set; }

        private readonly Dictionary<Sfx, AudioClip> _clips = new Dictionary<Sfx, AudioClip>();
        private readonly List<AudioSource> _pool = new List<AudioSource>();
        private readonly List<AudioSource> _spatial = new List<AudioSource>();
        /// <summary>
        /// Play checks this before the built clips; PlayAt ignores it.
        /// </summary>
        public readonly Dictionary<Sfx, AudioClip> Overrides = new Dictionary<Sfx, AudioClip>();
        private AudioSource _music;
        /// <summary>
        /// Round-robin cursors into _pool and _spatial: each play takes the next source and wraps
        /// at the end of its list.
        /// </summary>
        private int _next;
        private int _nextSpatial;
        /// <summary>
        /// Static, so once built, one hum clip is shared by all instances.
        /// </summary>
        private static AudioClip _hum;

        private void Awake()
        {
            Instance = this;
            // Pitch is a per-source setting, so taking ten sources in turn lets up to ten cues
            // with different pitches overlap.
            for (int i = 0; i < 10; i++)
            {
                var s = gameObject.AddComponent<AudioSource>();
                s.playOnAwake = false;
                _pool.Add(s);
            }
            // reusable 3D emitters for positional sounds
            for (int i = 0; i < 12; i++)
            {
                var go = new GameObject("Spatial Audio " + i);
                go.transform.SetParent(transform, false);
                var s = go.AddComponent<AudioSource>();
                s.playOnAwake = false;
                // Fully 3D: full volume within 2 m, fading linearly to silence at 22 m. Doppler is
                // off so moving emitters keep their pitch.
                s.spatialBlend = 1f;
                s.rolloffMode = AudioRolloffMode.Linear;
                s.minDistance = 2f;
                s.maxDistance = 22f;
                s.dopplerLevel = 0f;
                _spatial.Add(s);
            }
            // Music has its own looping source, so one-shots never take it over.
            _music = gameObject.AddComponent<AudioSource>();
            _music.loop = true;
            _music.playOnAwake = false;
            BuildClips();
        }

        private void Start()
        {
            // Without a SettingsService instance here, volumes take SettingsData defaults once and
            // are never updated.
            if (SettingsService.Instance != null) SettingsService.Instance.Changed += ApplyVolumes;
            ApplyVolumes();
            // Batch mode skips the music, so a headless run synthesizes and plays no audio.
            if (!Application.isBatchMode)
            {
                _music.clip = ProceduralAudio.AmbientLoop();
                _music.Play();
            }
        }

        private void BuildClips()
        {
            // Returning here leaves _clips empty in batch mode, which makes both play paths return
            // early.
            if (Application.isBatchMode) return;
            // named cues for the events players actually hear
            _clips[Sfx.Click] = ProceduralAudio.Build("click", new ProceduralAudio.Note(900, 0, 0.05f, ProceduralAudio.Wave.Triangle, 0.4f, 700));
            _clips[Sfx.Hover] = ProceduralAudio.Build("hover", new ProceduralAudio.Note(1400, 0, 0.03f, ProceduralAudio.Wave.Sine, 0.15f));
            // Join and Leave use the same two notes in opposite order, rising for a join and
            // falling for a leave. The second note starts at 0.10 s, overlapping the first by 0.02
            // s.
            _clips[Sfx.Join] = ProceduralAudio.Build("join", new ProceduralAudio.Note(523, 0, 0.12f, ProceduralAudio.Wave.Triangle), new ProceduralAudio.Note(784, 0.10f, 0.18f, ProceduralAudio.Wave.Triangle));
            _clips[Sfx.Leave] = ProceduralAudio.Build("leave", new ProceduralAudio.Note(784, 0, 0.12f, ProceduralAudio.Wave.Triangle), new ProceduralAudio.Note(523, 0.10f, 0.18f, ProceduralAudio.Wave.Triangle));
            _clips[Sfx.TaskStep] = ProceduralAudio.Build("step", new ProceduralAudio.Note(660, 0, 0.10f, ProceduralAudio.Wave.Sine, 0.4f), new ProceduralAudio.Note(990, 0.07f, 0.12f, ProceduralAudio.Wave.Sine, 0.3f));
            _clips[Sfx.TaskComplete] = ProceduralAudio.Build("complete", new ProceduralAudio.Note(523, 0, 0.12f, ProceduralAudio.Wave.Triangle), new ProceduralAudio.Note(659, 0.09f, 0.12f, ProceduralAudio.Wave.Triangle), new ProceduralAudio.Note(784, 0.18f, 0.12f, ProceduralAudio.Wave.Triangle), new ProceduralAudio.Note(1046, 0.27f, 0.30f, ProceduralAudio.Wave.Triangle));
            _clips[Sfx.TaskFail] = ProceduralAudio.Build("fail", new ProceduralAudio.Note(300, 0, 0.25f, ProceduralAudio.Wave.Square, 0.25f, 180));
            // Noise notes pass frequency 0 because the noise wave ignores pitch.
            _clips[Sfx.Sabotage] = ProceduralAudio.Build("sabotage", new ProceduralAudio.Note(220, 0, 0.5f, ProceduralAudio.Wave.Saw, 0.35f, 90), new ProceduralAudio.Note(0, 0, 0.4f, ProceduralAudio.Wave.Noise, 0.15f));
            _clips[Sfx.Alarm] = ProceduralAudio.Build("alarm", new ProceduralAudio.Note(880, 0, 0.25f, ProceduralAudio.Wave.Square, 0.25f, 660), new ProceduralAudio.Note(880, 0.30f, 0.25f, ProceduralAudio.Wave.Square, 0.25f, 660));
            _clips[Sfx.Door] = ProceduralAudio.Build("door", new ProceduralAudio.Note(120, 0, 0.30f, ProceduralAudio.Wave.Square, 0.3f, 60), new ProceduralAudio.Note(0, 0, 0.15f, ProceduralAudio.Wave.Noise, 0.2f));
            _clips[Sfx.Vote] = ProceduralAudio.Build("vote", new ProceduralAudio.Note(440, 0, 0.08f, ProceduralAudio.Wave.Square, 0.25f), new ProceduralAudio.Note(660, 0.06f, 0.15f, ProceduralAudio.Wave.Triangle, 0.35f));
            _clips[Sfx.Win] = ProceduralAudio.Build("win", new ProceduralAudio.Note(523, 0, 0.20f, ProceduralAudio.Wave.Triangle), new ProceduralAudio.Note(659, 0.15f, 0.20f, ProceduralAudio.Wave.Triangle), new ProceduralAudio.Note(784, 0.30f, 0.20f, ProceduralAudio.Wave.Triangle), new ProceduralAudio.Note(1046, 0.45f, 0.6f, ProceduralAudio.Wave.Triangle), new ProceduralAudio.Note(523, 0.45f, 0.6f, ProceduralAudio.Wave.Sine, 0.3f));
            _clips[Sfx.Lose] = ProceduralAudio.Build("lose", new ProceduralAudio.Note(392, 0, 0.3f, ProceduralAudio.Wave.Triangle), new ProceduralAudio.Note(311, 0.25f, 0.3f, ProceduralAudio.Wave.Triangle), new ProceduralAudio.Note(262, 0.5f, 0.7f, ProceduralAudio.Wave.Triangle, 0.5f, 200));
            _clips[Sfx.Countdown] = ProceduralAudio.Build("count", new ProceduralAudio.Note(600, 0, 0.12f, ProceduralAudio.Wave.Sine, 0.5f));
            _clips[Sfx.CountdownGo] = ProceduralAudio.Build("go", new ProceduralAudio.Note(900, 0, 0.35f, ProceduralAudio.Wave.Sine, 0.5f), new ProceduralAudio.Note(1350, 0, 0.35f, ProceduralAudio.Wave.Sine, 0.25f));
            _clips[Sfx.EventStart] = ProceduralAudio.Build("event", new ProceduralAudio.Note(300, 0, 0.6f, ProceduralAudio.Wave.Sine, 0.4f, 900), new ProceduralAudio.Note(600, 0.1f, 0.5f, ProceduralAudio.Wave.Triangle, 0.2f, 1200));
            _clips[Sfx.Meeting] = ProceduralAudio.Build("meeting", new ProceduralAudio.Note(660, 0, 0.2f, ProceduralAudio.Wave.Square, 0.3f), new ProceduralAudio.Note(660, 0.25f, 0.2f, ProceduralAudio.Wave.Square, 0.3f), new ProceduralAudio.Note(990, 0.50f, 0.4f, ProceduralAudio.Wave.Square, 0.3f));
            _clips[Sfx.Chat] = ProceduralAudio.Build("chat", new ProceduralAudio.Note(1200, 0, 0.05f, ProceduralAudio.Wave.Sine, 0.2f, 1500));
            _clips[Sfx.Error] = ProceduralAudio.Build("error", new ProceduralAudio.Note(200, 0, 0.15f, ProceduralAudio.Wave.Square, 0.25f));
            _clips[Sfx.RoleCitizen] = ProceduralAudio.Build("citizen", new ProceduralAudio.Note(392, 0, 0.4f, ProceduralAudio.Wave.Triangle), new ProceduralAudio.Note(587, 0.2f, 0.6f, ProceduralAudio.Wave.Triangle));
            _clips[Sfx.RoleLiar] = ProceduralAudio.Build("liar", new ProceduralAudio.Note(110, 0, 1f, ProceduralAudio.Wave.Saw, 0.3f, 80), new ProceduralAudio.Note(233, 0.1f, 0.9f, ProceduralAudio.Wave.Triangle, 0.3f, 220));
            // Footsteps pair a 60 ms noise burst with a short thump sliding from 110 to 70 Hz.
            _clips[Sfx.Step] = ProceduralAudio.Build("step", new ProceduralAudio.Note(0, 0, 0.06f, ProceduralAudio.Wave.Noise, 0.25f), new ProceduralAudio.Note(110, 0, 0.07f, ProceduralAudio.Wave.Sine, 0.3f, 70));
            _clips[Sfx.Whoosh] = ProceduralAudio.Build("whoosh", new ProceduralAudio.Note(0, 0, 0.7f, ProceduralAudio.Wave.Noise, 0.25f), new ProceduralAudio.Note(500, 0, 0.7f, ProceduralAudio.Wave.Sine, 0.15f, 120));
            _clips[Sfx.Reveal] = ProceduralAudio.Build("reveal", new ProceduralAudio.Note(80, 0, 0.5f, ProceduralAudio.Wave.Sine, 0.6f, 50), new ProceduralAudio.Note(0, 0, 0.12f, ProceduralAudio.Wave.Noise, 0.3f), new ProceduralAudio.Note(160, 0.05f, 0.4f, ProceduralAudio.Wave.Triangle, 0.3f, 100));
            _clips[Sfx.Package] = ProceduralAudio.Build("package", new ProceduralAudio.Note(784, 0, 0.1f, ProceduralAudio.Wave.Sine, 0.5f), new ProceduralAudio.Note(1175, 0.08f, 0.10f, ProceduralAudio.Wave.Sine, 0.5f), new ProceduralAudio.Note(1568, 0.16f, 0.20f, ProceduralAudio.Wave.Sine, 0.5f));
            _clips[Sfx.Bad] = ProceduralAudio.Build("bad", new ProceduralAudio.Note(330, 0, 0.25f, ProceduralAudio.Wave.Saw, 0.3f, 165), new ProceduralAudio.Note(165, 0.2f, 0.5f, ProceduralAudio.Wave.Triangle, 0.4f, 110));
            _clips[Sfx.Me] = ProceduralAudio.Build("me", new ProceduralAudio.Note(440, 0, 0.15f, ProceduralAudio.Wave.Sine, 0.3f), new ProceduralAudio.Note(440, 0.18f, 0.25f, ProceduralAudio.Wave.Sine, 0.25f));
        }

        private void ApplyVolumes()
        {
            // Music is scaled to 60% of its setting, so a music volume of 0.5 plays at 0.3. Both
            // effect pools take the effects setting unchanged.
            var d = SettingsService.Instance != null ? SettingsService.Instance.Data : new SettingsData();
            AudioListener.volume = d.masterVolume;
            _music.volume = d.musicVolume * 0.6f;
            foreach (var s in _pool) s.volume = d.sfxVolume;
            foreach (var s in _spatial) s.volume = d.sfxVolume;
        }

        public static void Play(Sfx sfx, float pitchJitter = 0)
        {
            if (Instance == null) return;
            Instance.PlayInternal(sfx, pitchJitter);
        }

        /// <summary>Positional sound — heard from position, quieter with distance,
        /// skipped entirely when more than 30m from the main camera.</summary>
        public static void PlayAt(Sfx sfx, UnityEngine.Vector3 position, float volume = 1f)
        {
            if (Instance == null) return;
            var cam = UnityEngine.Camera.main;
            // Comparing squared distances avoids a square root. With no main camera, nothing is
            // culled.
            if (cam != null && (cam.transform.position - position).sqrMagnitude > 30f * 30f) return;
            Instance.PlaySpatial(sfx, position, volume);
        }

        private void PlaySpatial(Sfx sfx, UnityEngine.Vector3 position, float volume)
        {
            // Only built clips are looked up here, so an override never plays positionally.
            if (!_clips.TryGetValue(sfx, out var clip)) return;
            var s = _spatial[_nextSpatial];
            _nextSpatial = (_nextSpatial + 1) % _spatial.Count;
            s.transform.position = position;
            // Each positional play gets a fixed random pitch spread of up to 8% either way.
            s.pitch = 1f + Random.Range(-0.08f, 0.08f);
            s.PlayOneShot(clip, volume);
        }

        /// <summary>A looping low power hum, built on first use.</summary>
        public static AudioClip Hum
        {
            // In batch mode this stays null and is re-evaluated on every read.
            get { return _hum ?? (_hum = Application.isBatchMode ? null : ProceduralAudio.HumLoop()); }
        }

        private void PlayInternal(Sfx sfx, float pitchJitter)
        {
            // An override replaces the built clip for Play, and a cue with neither is dropped
            // without sound.
            if (!Overrides.TryGetValue(sfx, out var clip) && !_clips.TryGetValue(sfx, out clip)) return;
            var s = _pool[_next];
            _next = (_next + 1) % _pool.Count;
            // A jitter of 0.1 gives a pitch from 0.9 to 1.1; the default 0 keeps it at exactly 1.
            s.pitch = 1f + Random.Range(-pitchJitter, pitchJitter);
            s.PlayOneShot(clip);
        }
    }
}
