// Stand-in for UnityEngine.AudioSource, AudioClip, AudioListener and UnityEngine.Audio.AudioMixer: nothing is
// heard; a source plays for its clip's length on the simulated clock, a mixer keeps its exposed values by name.
using System;
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        [NonSerialized] readonly Dictionary<string, float> values = new Dictionary<string, float>();

        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) { return values.TryGetValue(name, out value); }
    }
}

namespace UnityEngine
{
    public class AudioClip : Object
    {
        internal int samples { get; private set; }
        internal int channels { get; private set; }
        internal int frequency { get; private set; }
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f;
        public bool loop, mute, playOnAwake = true;
        [NonSerialized] bool playing;
        [NonSerialized] float startedAt;

        // A clip plays for length / |pitch| seconds of real time unless it loops.
        public bool isPlaying
        {
            get
            {
                if (!playing || clip == null) return false;
                if (loop) return true;
                float p = Mathf.Abs(pitch);
                return p > 0f && Time.realtimeSinceStartup - startedAt < clip.length / p;
            }
        }
        public void Play()
        {
            if (clip == null) return;
            playing = true;
            startedAt = Time.realtimeSinceStartup;
        }

        protected internal override void OnEngineEnable() { if (playOnAwake) Play(); }
        protected internal override void OnEngineDisable() { playing = false; }
    }

    public class AudioListener : Behaviour { }
}
