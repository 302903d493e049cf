// Stand-in for UnityEngine.ParticleSystem and its main and emission modules: no particles are simulated;
// the system keeps its settings and whether it plays, and the module structs write through to it.
using System;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        float duration = 5f;
        bool loop = true, playOnAwake = true;
        float startLifetime = 5f, startSize = 1f;
        Color startColor = Color.white;
        bool emissionEnabled = true;
        float rateOverTime = 10f;
        [NonSerialized] bool playing, paused;

        public bool isPlaying { get { return playing && !paused; } }
        public bool isStopped { get { return !playing; } }
        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }

        public void Play() { Play(true); }
        public void Play(bool withChildren) { Each(withChildren, p => { p.playing = true; p.paused = false; }); }
        void Stop(bool withChildren) { Each(withChildren, p => { p.playing = false; p.paused = false; }); }
        public void Pause() { Pause(true); }
        public void Pause(bool withChildren) { Each(withChildren, p => p.paused = p.playing); }

        void Each(bool withChildren, Action<ParticleSystem> f)
        {
            if (!withChildren || gameObject == null) { f(this); return; }
            foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) f(p);
        }

        protected internal override void OnEngineEnable() { if (playOnAwake) Play(false); }
        protected internal override void OnEngineDisable() { Stop(false); }

        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float v) { return new MinMaxCurve(v); }
        }

        public struct MinMaxGradient
        {
            public Color color;
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color c) { return new MinMaxGradient(c); }
        }

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float duration { get { return ps.duration; } set { ps.duration = value; } }
            public bool loop { get { return ps.loop; } set { ps.loop = value; } }
            public bool playOnAwake { get { return ps.playOnAwake; } set { ps.playOnAwake = value; } }
            public MinMaxCurve startLifetime { get { return ps.startLifetime; } set { ps.startLifetime = value.constant; } }
            public MinMaxCurve startSize { get { return ps.startSize; } set { ps.startSize = value.constant; } }
            public MinMaxGradient startColor { get { return ps.startColor; } set { ps.startColor = value.color; } }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get { return ps.emissionEnabled; } set { ps.emissionEnabled = value; } }
            public MinMaxCurve rateOverTime { get { return ps.rateOverTime; } set { ps.rateOverTime = value.constant; } }
        }
    }
}
