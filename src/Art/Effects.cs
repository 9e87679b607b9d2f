/*
 * Small self-contained visual behaviours for single objects: a spinner with optional bobbing,
 * texture scrolling, a fixed colour tint and a flickering light. The tint and scroll behaviours
 * write per-renderer MaterialPropertyBlock values, so the shared materials stay unchanged.
 */
using UnityEngine;

namespace LastLie.Art
{
    /// <summary>Self-rotating / self-bobbing object (pickups, gate tokens, etc.).</summary>
    public class Spinner : MonoBehaviour
    {
        public Vector3 degreesPerSecond = new(0, 45, 0);
        public bool bob;
        public float bobHeight = 0.08f;
        Vector3 _base;

        /// <summary>
        /// Bobbing is an offset from this captured start position and overwrites localPosition
        /// every frame, so any other change to this transform's local position is lost while bob is
        /// on.
        /// </summary>
        void Start() => _base = transform.localPosition;

        void Update()
        {
            transform.Rotate(degreesPerSecond * Time.deltaTime, Space.Self);
            if (bob)
            {
                // The offset swings by ±bobHeight with a period of 2π/1.6, about 3.9 seconds.
                transform.localPosition = _base + Vector3.up * (Mathf.Sin(Time.time * 1.6f) * bobHeight);
            }
        }
    }

    /// <summary>Slow scrolling of a material's base-map offset (animated bands/clouds without a Lit shader).</summary>
    public class ScrollingTexture : MonoBehaviour
    {
        public Vector2 speed = new(0, 0.08f);
        MaterialPropertyBlock _mpb;
        Renderer _r;
        Vector2 _offset;
        static readonly int StId = Shader.PropertyToID("_BaseMap_ST");

        Vector4 _baseSt = new(1, 1, 0, 0);

        void Start()
        {
            _r = GetComponent<Renderer>();
            _mpb = new MaterialPropertyBlock();
            // A random start offset keeps instances that share a material from scrolling in step.
            _offset = new Vector2(Random.value, Random.value);
            if (_r.sharedMaterial != null && _r.sharedMaterial.HasProperty(StId))
            {
                // The material's own tiling is kept as the base, and only the offset part is
                // replaced each frame.
                _baseSt = _r.sharedMaterial.GetVector(StId);
            }
        }

        void Update()
        {
            if (_r == null || !_r.isVisible)
            {
                return;
            }

            _offset += speed * Time.deltaTime;
            _r.GetPropertyBlock(_mpb);
            // The _ST vector holds tiling in xy and offset in zw; % 1 keeps the accumulated offset
            // within one repeat.
            _mpb.SetVector(StId, new Vector4(_baseSt.x, _baseSt.y, _offset.x % 1f, _offset.y % 1f));
            _r.SetPropertyBlock(_mpb);
        }
    }

    /// <summary>Holds a renderer at a fixed per-instance color (keeps non-instanced materials unique).</summary>
    [RequireComponent(typeof(Renderer))]
    public class FixedTint : MonoBehaviour
    {
        public Color color = Color.white;

        void Awake() => Apply();

        /// <summary>
        /// Reapplies the colour when values change in the inspector.
        /// </summary>
        void OnValidate() => Apply();

        public void Apply()
        {
            var r = GetComponent<Renderer>();
            if (r == null)
            {
                return;
            }

            var mpb = new MaterialPropertyBlock();
            r.GetPropertyBlock(mpb);
            mpb.SetColor("_BaseColor", color);
            r.SetPropertyBlock(mpb);
        }
    }

    /// <summary>Subtle random flicker for industrial practical lights.</summary>
    [RequireComponent(typeof(Light))]
    public class FlickerLight : MonoBehaviour
    {
        public float minScale = 0.25f;
        Light _light;
        float _base, _next, _until;

        void Start()
        {
            _light = GetComponent<Light>();
            _base = _light.intensity;
        }

        void Update()
        {
            // _next starts at zero, so the first frame schedules a dip. After that, a dip window
            // of 0.05–0.25 s opens every 1.5–5 s.
            if (Time.time > _next)
            {
                _until = Time.time + Random.Range(0.05f, 0.25f);
                _next = Time.time + Random.Range(1.5f, 5f);
            }

            // Inside the window the light turns off on frames where the noise is above 0.4, except
            // on about 30% of those frames, chosen at random.
            bool dipping = Time.time < _until && Mathf.PerlinNoise(Time.time * 40f, 0f) > 0.4f;
            _light.enabled = !dipping || Random.value > 0.7f;
        }
    }
}
