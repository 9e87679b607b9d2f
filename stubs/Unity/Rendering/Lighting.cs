// Stand-in for UnityEngine's Light, Camera, ReflectionProbe and RenderSettings: settings are kept,
// nothing is lit or drawn.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum LightType
    {
        Spot = 0,
        Directional = 1,
        Point = 2
    }

    public enum LightShadows
    {
        None = 0,
        Hard = 1,
        Soft = 2
    }

    public enum FogMode
    {
        Linear = 1,
        Exponential = 2,
        ExponentialSquared = 3
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public LightShadows shadows { get; set; } = LightShadows.None;
    }

    public class Camera : Behaviour
    {
        static readonly List<Camera> _all = new List<Camera>();

        public Camera() => _all.Add(this);

        /// <summary>The first active and enabled camera tagged "MainCamera", else the first active and enabled one.</summary>
        public static Camera main
        {
            get
            {
                _all.RemoveAll(c => c == null);
                // Unlike Unity, whose Camera.main gives null when no enabled camera is tagged
                // MainCamera, this stub falls back to any active, enabled camera.
                return _all.Find(c => c.isActiveAndEnabled && c.CompareTag("MainCamera")) ?? _all.Find(c => c.isActiveAndEnabled);
            }
        }
    }

    public class ReflectionProbe : Behaviour
    {
        public ReflectionProbeMode mode { get; set; } = ReflectionProbeMode.Baked;
        public Vector3 size { get; set; } = new Vector3(10f, 10f, 10f);
        public bool boxProjection { get; set; }
        public int resolution { get; set; } = 128;
        public float intensity { get; set; } = 1f;
    }

    public static class RenderSettings
    {
        public static Color ambientSkyColor { get; set; } = new Color(0.212f, 0.227f, 0.259f);
        public static Color ambientEquatorColor { get; set; } = new Color(0.114f, 0.125f, 0.133f);
        public static Color ambientGroundColor { get; set; } = new Color(0.047f, 0.043f, 0.035f);
        public static bool fog { get; set; }
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f);
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
    }
}
