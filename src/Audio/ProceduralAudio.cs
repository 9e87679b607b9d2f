/*
 * Synthesizes mono 44.1 kHz AudioClips in code. Build mixes a list of notes into one clip, each
 * note an oscillator with an optional pitch slide and a fade. AmbientLoop and HumLoop make fixed
 * looping drones. Every sample is computed straight into a float array and handed to
 * AudioClip.Create and SetData.
 */
using System;
using UnityEngine;

namespace LastLie.Audio
{
    public static class ProceduralAudio
    {
        public struct Note
        {
            public float Freq;
            public float EndFreq;
            public float Start;
            public float Duration;
            public float Volume;
            public Wave Wave;

            /// <summary>
            /// An endFreq below zero, the default -1, means no slide: the note ends at its start
            /// pitch.
            /// </summary>
            public Note(float freq, float start, float duration, Wave wave = Wave.Sine, float volume = 0.5f, float endFreq = -1)
            {
                Freq = freq;
                EndFreq = endFreq < 0 ? freq : endFreq;
                Start = start;
                Duration = duration;
                Wave = wave;
                Volume = volume;
            }
        }

        public enum Wave { Sine, Square, Triangle, Saw, Noise }

        private const int Rate = 44100;

        public static AudioClip Build(string name, params Note[] notes)
        {
            float total = 0;
            foreach (var n in notes) total = Mathf.Max(total, n.Start + n.Duration);
            // Sized to the latest note end plus one sample: a 0.25 s note gives ceil(11025) + 1 =
            // 11026 samples.
            int length = Mathf.CeilToInt(total * Rate) + 1;
            var data = new float[length];
            // Noise is seeded from the clip name, so within one run, clips with the same name
            // share a noise sequence.
            var rng = new System.Random(name.GetHashCode());
            foreach (var n in notes)
            {
                int begin = (int)(n.Start * Rate);
                int count = (int)(n.Duration * Rate);
                double phase = 0;
                // The second check stops a note whose samples would run past the end of the
                // buffer.
                for (int i = 0; i < count && begin + i < length; i++)
                {
                    float t = (float)i / count;
                    float freq = Mathf.Lerp(n.Freq, n.EndFreq, t);
                    // Phase counts cycles in double precision, and only its fraction p, from 0 up
                    // to 1, shapes the wave. This keeps a sliding frequency continuous.
                    phase += freq / Rate;
                    float p = (float)(phase - Math.Floor(phase));
                    float v;
                    switch (n.Wave)
                    {
                        case Wave.Square: v = p < 0.5f ? 1 : -1; break;
                        case Wave.Triangle: v = 4 * Mathf.Abs(p - 0.5f) - 1; break;
                        case Wave.Saw: v = 2 * p - 1; break;
                        case Wave.Noise: v = (float)(rng.NextDouble() * 2 - 1); break;
                        default: v = Mathf.Sin(p * Mathf.PI * 2); break;
                    }
                    // fast attack, smooth decay
                    float env = Mathf.Min(1f, i / 220.5f) * Mathf.Pow(1 - t, 1.6f);
                    data[begin + i] += v * env * n.Volume;
                }
            }
            // Notes are summed, so overlaps can exceed full scale; clamping keeps every sample
            // within -1 to 1.
            for (int i = 0; i < length; i++) data[i] = Mathf.Clamp(data[i], -1f, 1f);
            var clip = AudioClip.Create(name, length, 1, Rate, false);
            clip.SetData(data, 0);
            return clip;
        }

        /// <summary>A calm, seamless background drone (quiet, played low).</summary>
        public static AudioClip AmbientLoop()
        {
            const int frames = Rate * 8;
            var data = new float[frames];
            var freqs = new[] { 55f, 82.41f, 110f, 164.81f };
            for (int i = 0; i < frames; i++)
            {
                float t = i / (float)Rate;
                float v = 0;
                for (int k = 0; k < freqs.Length; k++)
                {
                    // round each oscillator to a whole number of cycles per loop so
                    // it returns exactly to its starting point — no audible kink
                    float f = Mathf.Round(freqs[k] * 8) / 8f;
                    // Each tone's swell completes k + 1 whole cycles in 8 s, so it also meets the
                    // loop seam smoothly. The weights 0.12/(k+1) keep the summed peak near 0.25.
                    float amp = 0.6f + 0.4f * Mathf.Sin(2 * Mathf.PI * (k + 1) * t / 8f);
                    v += Mathf.Sin(2 * Mathf.PI * f * t) * amp * (0.12f / (k + 1));
                }
                data[i] = v;
            }
            var clip = AudioClip.Create("ambient", frames, 1, Rate, false);
            clip.SetData(data, 0);
            return clip;
        }

        /// <summary>A low "power on" hum, seamless over two seconds.</summary>
        public static AudioClip HumLoop()
        {
            const int frames = Rate * 2;
            var data = new float[frames];
            for (int i = 0; i < frames; i++)
            {
                float t = i / (float)Rate;
                // 60, 120 and 180 Hz each fit whole cycles into 2 s. The wobble on 180 Hz,
                // sin(πt), also completes one full cycle in that time, so the clip loops without a
                // click.
                data[i] = Mathf.Sin(2 * Mathf.PI * 60f * t) * 0.25f
                        + Mathf.Sin(2 * Mathf.PI * 120f * t) * 0.12f
                        + Mathf.Sin(2 * Mathf.PI * 180f * t) * 0.05f * (0.5f + 0.5f * Mathf.Sin(Mathf.PI * t));
            }
            var clip = AudioClip.Create("hum", frames, 1, Rate, false);
            clip.SetData(data, 0);
            return clip;
        }
    }
}
