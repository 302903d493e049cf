// Stand-in for UnityEngine.ParticleSystem and its main and emission modules: no particles are simulated;
// the system keeps its settings and whether it plays, and the module structs write through to it.
using System;

namespace UnityEngine
{
    /// <summary>
    /// isPlaying only follows the component being enabled, unlike Unity, where Play, Stop and
    /// playOnAwake decide it; MinMaxCurve and MinMaxGradient keep only one constant or one color.
    /// </summary>
    public class ParticleSystem : Component
    {
        float startLifetime = 5f;
        Color startColor = Color.white;
        bool emissionEnabled = true;
        float rateOverTime = 10f;
        [NonSerialized] bool playing;

        public bool isPlaying { get { return playing; } }
        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }

        protected internal override void OnEngineEnable() { playing = true; }
        protected internal override void OnEngineDisable() { playing = false; }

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
            public MinMaxCurve startLifetime { get { return ps.startLifetime; } set { ps.startLifetime = value.constant; } }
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
