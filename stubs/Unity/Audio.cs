// Stand-in for Unity's audio (UnityEngine, UnityEngine.Audio): AudioClip, AudioSource, AudioMixerGroup.
// It is a stand-in: nothing is heard; clips keep their samples, and each PlayOneShot is recorded in
// AudioSource.Played (stand-in only) where a run can read it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioRolloffMode { Linear = 1 }

    public sealed class AudioClip : Object
    {
        private float[] _data;

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, _data = new float[lengthSamples * channels] };

        public bool SetData(float[] data, int offsetSamples)
        {
            Array.Copy(data, 0, _data, offsetSamples * channels, Math.Min(data.Length, _data.Length - offsetSamples * channels));
            return true;
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            Array.Copy(_data, offsetSamples * channels, data, 0, Math.Min(data.Length, _data.Length - offsetSamples * channels));
            return true;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public AudioRolloffMode rolloffMode { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float dopplerLevel { get; set; } = 1f;
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        /// <summary>Stand-in only: every clip given to PlayOneShot, with its volume, in order.</summary>
        public readonly List<(AudioClip clip, float volume)> Played = new List<(AudioClip clip, float volume)>();

        public void PlayOneShot(AudioClip clip, float volumeScale) => Played.Add((clip, volumeScale));
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}
