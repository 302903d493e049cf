// Stand-in for UnityEngine.Renderer, MeshRenderer, MeshFilter, Mesh, Material, Shader, LineRenderer, TrailRenderer,
// Gradient and UnityEngine.Rendering.ShadowCastingMode: nothing is drawn; each keeps what is set on it.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// A Renderer's material getter clones its shared Material once, a Material keeps set values in
    /// a dictionary keyed by PropertyToID ids, and LineRenderer colors read and write a Gradient
    /// that interpolates linearly between keys.
    /// </summary>
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public Material[] sharedMaterials = new Material[1];
        [NonSerialized] bool ownsMaterial;

        public Material sharedMaterial
        {
            get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
            set { if (sharedMaterials.Length == 0) sharedMaterials = new Material[1]; sharedMaterials[0] = value; ownsMaterial = false; }
        }
        // The first read gives this renderer its own copy of the shared material, as the engine does.
        public Material material
        {
            get
            {
                if (!ownsMaterial && sharedMaterial != null) { sharedMaterial = new Material(sharedMaterial); ownsMaterial = true; }
                return sharedMaterial;
            }
            set { sharedMaterial = value; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
    }

    public class Mesh : Object
    {
        public Mesh() { name = ""; }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        public static Shader Find(string name)
        {
            Shader s;
            // Any name gives a shader, made on first request and then reused, unlike Unity, where
            // Find returns null for a shader it cannot find.
            if (!shaders.TryGetValue(name, out s)) shaders[name] = s = new Shader { name = name };
            return s;
        }
        public static int PropertyToID(string name)
        {
            int id;
            if (!ids.TryGetValue(name, out id)) ids[name] = id = ids.Count + 1;
            return id;
        }
    }

    // A property counts as present once it has been set on the material.
    public class Material : Object
    {
        public Shader shader;
        public Vector2 mainTextureOffset;
        Dictionary<int, object> props = new Dictionary<int, object>();

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            mainTextureOffset = source.mainTextureOffset;
            props = new Dictionary<int, object>(source.props);
        }

        T Get<T>(int id, T def) { object v; return props.TryGetValue(id, out v) && v is T ? (T)v : def; }
        public bool HasProperty(int id) { return props.ContainsKey(id); }
        public void SetColor(int id, Color c) { props[id] = c; }
        public void SetColor(string name, Color c) { SetColor(Shader.PropertyToID(name), c); }
        public Color GetColor(int id) { return Get(id, default(Color)); }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color color, float time) { this.color = color; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        GradientColorKey[] cKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] aKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientAlphaKey[] alphaKeys { get { return (GradientAlphaKey[])aKeys.Clone(); } set { aKeys = (GradientAlphaKey[])value.Clone(); } }
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { cKeys = (GradientColorKey[])colorKeys.Clone(); this.alphaKeys = alphaKeys; }
        internal Gradient Copy() { return new Gradient { cKeys = cKeys, aKeys = aKeys }; }

        internal Color Evaluate(float t)
        {
            Color c = Color.white;
            float a = 1f;
            for (int i = 0; i < cKeys.Length; i++)
            {
                if (i == 0 || t >= cKeys[i].time) c = cKeys[i].color;
                if (i > 0 && t > cKeys[i - 1].time && t < cKeys[i].time)
                    c = Color.Lerp(cKeys[i - 1].color, cKeys[i].color, (t - cKeys[i - 1].time) / (cKeys[i].time - cKeys[i - 1].time));
            }
            for (int i = 0; i < aKeys.Length; i++)
            {
                if (i == 0 || t >= aKeys[i].time) a = aKeys[i].alpha;
                if (i > 0 && t > aKeys[i - 1].time && t < aKeys[i].time)
                    a = Mathf.Lerp(aKeys[i - 1].alpha, aKeys[i].alpha, (t - aKeys[i - 1].time) / (aKeys[i].time - aKeys[i - 1].time));
            }
            c.a = a;
            return c;
        }
    }

    public class LineRenderer : Renderer
    {
        public bool useWorldSpace = true;
        public float startWidth = 1f, endWidth = 1f;
        Vector3[] positions = { Vector3.zero, new Vector3(0f, 0f, 1f) };
        Gradient gradient = new Gradient();

        public int positionCount
        {
            get { return positions.Length; }
            set { Array.Resize(ref positions, Math.Max(0, value)); }
        }
        public void SetPosition(int index, Vector3 p)
        {
            if (index < 0 || index >= positions.Length) { Debug.LogError("LineRenderer.SetPosition index " + index + " out of bounds!"); return; }
            positions[index] = p;
        }
        public Vector3 GetPosition(int index) { return positions[index]; }
        public Gradient colorGradient { get { return gradient.Copy(); } set { gradient = value.Copy(); } }
        public Color startColor { get { return gradient.Evaluate(0f); } set { SetEnds(value, endColor); } }
        public Color endColor { get { return gradient.Evaluate(1f); } set { SetEnds(startColor, value); } }

        void SetEnds(Color s, Color e)
        {
            gradient.SetKeys(new[] { new GradientColorKey(s, 0f), new GradientColorKey(e, 1f) },
                new[] { new GradientAlphaKey(s.a, 0f), new GradientAlphaKey(e.a, 1f) });
        }
    }

    // Draws nothing: it keeps its time, and Clear has no points to drop.
    public class TrailRenderer : Renderer
    {
        public float time = 5f;
        public void Clear() { }
    }
}
