// Stand-in for UnityEngine's AudioClip, AudioSource, AudioListener and AudioRolloffMode: clips keep
// their samples and sources their settings; nothing is heard.
using System;

namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Logarithmic = 0,
        Linear = 1,
        Custom = 2
    }

    public class AudioClip : Object
    {
        float[] _data;

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip
            {
                name = name, samples = lengthSamples, channels = channels, frequency = frequency,
                _data = new float[lengthSamples * channels]
            };

        /// <summary>Copies interleaved samples in, starting at a sample frame.</summary>
        public bool SetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            Array.Copy(data, 0, _data, start, Math.Min(data.Length, _data.Length - start));
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        bool _playing;
        float _endTime;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public AudioRolloffMode rolloffMode { get; set; } = AudioRolloffMode.Logarithmic;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float dopplerLevel { get; set; } = 1f;

        /// <summary>True from Play until Stop, or until a non-looping clip's length has passed.</summary>
        public bool isPlaying => _playing && (loop || Time.time < _endTime);

        public void Play()
        {
            _playing = clip != null;
            _endTime = Time.time + (clip != null ? clip.length / Math.Max(Math.Abs(pitch), 0.01f) : 0f);
        }

        public void Stop() => _playing = false;

        /// <summary>One-shots layer on the source without changing clip or isPlaying; nothing is heard.</summary>
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }
}
