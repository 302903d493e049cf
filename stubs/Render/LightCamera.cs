// Stand-in for UnityEngine.Light, Camera and QualitySettings: nothing is lit or drawn; settings are kept and
// Camera.main is the enabled camera tagged MainCamera.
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
        public Color color = Color.white;
        public LightShadows shadows = LightShadows.None;
    }

    public static class QualitySettings
    {
        public static ShadowQuality shadows = ShadowQuality.All;
    }

    public class Camera : Behaviour
    {
        public static Camera main
        {
            get { return EngineLoop.All<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera")); }
        }
    }
}
