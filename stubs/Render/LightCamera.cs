// Stand-in for UnityEngine.Light, Camera and QualitySettings: nothing is lit or drawn; settings are kept and the
// camera maps points with a plain perspective model of Screen.width/height.
using System.Linq;

namespace UnityEngine
{
    public enum LightType { Spot, Directional, Point, Area }
    public enum LightShadows { None, Hard, Soft }
    public enum ShadowQuality { Disable, HardOnly, All }

    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public float intensity = 1f;
        public float range = 10f;
        public Color color = Color.white;
        public LightShadows shadows = LightShadows.None;
    }

    public static class QualitySettings
    {
        public static ShadowQuality shadows = ShadowQuality.All;
        public static float shadowDistance = 150f;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f, farClipPlane = 1000f;
        public int cullingMask = -1;
        public float depth;

        public static Camera main
        {
            get { return EngineLoop.All<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera")); }
        }
        public float aspect { get { return (float)Screen.width / Screen.height; } }

        // Screen x, y in pixels; z is the distance along the camera's forward axis.
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * l.z;
            if (Mathf.Abs(h) < 1e-6f) h = 1e-6f;
            return new Vector3((l.x / (h * aspect) + 1f) * 0.5f * Screen.width, (l.y / h + 1f) * 0.5f * Screen.height, l.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * s.z;
            var l = new Vector3((s.x / Screen.width * 2f - 1f) * h * aspect, (s.y / Screen.height * 2f - 1f) * h, s.z);
            return transform.position + transform.rotation * l;
        }
    }
}
