// Stand-in for UnityEngine's ParticleSystem (its module structs write through to the system, as in
// Unity), ParticleSystemRenderer, their enums, Gradient and AnimationCurve: settings are kept,
// no particle is simulated or drawn.
namespace UnityEngine
{
    public enum ParticleSystemRenderMode
    {
        Billboard = 0,
        Stretch = 1
    }

    public enum ParticleSystemScalingMode
    {
        Hierarchy = 0,
        Local = 1,
        Shape = 2
    }

    public enum ParticleSystemShapeType
    {
        Sphere = 0,
        Cone = 4,
        Box = 5,
        Circle = 10
    }

    public enum ParticleSystemSimulationSpace
    {
        Local = 0,
        World = 1
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public class Gradient
    {
        public GradientColorKey[] colorKeys { get; set; } = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys { get; set; } = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            // The caller's arrays are kept as they are, so changing one afterwards changes this
            // gradient; Unity copies the keys in, and its key getters hand back copies.
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }
    }

    /// <summary>A straight line from (timeStart, valueStart) to (timeEnd, valueEnd), the only curve the game makes.</summary>
    public class AnimationCurve
    {
        float _t0, _v0, _t1, _v1;

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve { _t0 = timeStart, _v0 = valueStart, _t1 = timeEnd, _v1 = valueEnd };
    }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        bool _loop = true, _playOnAwake = true, _playing = true;
        MinMaxCurve _startLifetime = 5f, _startSpeed = 5f, _startSize = 1f, _gravityModifier = 0f, _rateOverTime = 10f;
        MinMaxGradient _startColor = Color.white;
        int _maxParticles = 1000;
        ParticleSystemSimulationSpace _simulationSpace;
        ParticleSystemScalingMode _scalingMode = ParticleSystemScalingMode.Local;
        Burst[] _bursts = new Burst[0];
        ParticleSystemShapeType _shapeType = ParticleSystemShapeType.Cone;
        float _angle = 25f, _radius = 1f, _radiusThickness = 1f;
        bool _sizeEnabled, _colorEnabled;
        MinMaxCurve _size = 1f;
        MinMaxGradient _color = new Gradient();

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
        public bool isPlaying => _playing;

        /// <summary>
        /// withChildren is ignored here, while Unity also plays the child particle systems when it
        /// is true.
        /// </summary>
        public void Play(bool withChildren = true) => _playing = true;

        /// <summary>
        /// Both arguments are ignored: Unity uses withChildren to stop child systems too and, with
        /// StopEmittingAndClear, also removes the particles already alive.
        /// </summary>
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting) =>
            _playing = false;

        /// <summary>Emitted particles are not simulated here.</summary>
        public void Emit(int count) { }

        /// <summary>
        /// As with the other overload, nothing is emitted, although Unity emits count particles
        /// using these overrides.
        /// </summary>
        public void Emit(EmitParams emitParams, int count) { }

        public struct MainModule
        {
            readonly ParticleSystem _ps;
            internal MainModule(ParticleSystem ps) { _ps = ps; }

            public bool loop { get => _ps._loop; set => _ps._loop = value; }
            public bool playOnAwake { get => _ps._playOnAwake; set => _ps._playOnAwake = value; }
            public MinMaxCurve startLifetime { get => _ps._startLifetime; set => _ps._startLifetime = value; }
            public MinMaxCurve startSpeed { get => _ps._startSpeed; set => _ps._startSpeed = value; }
            public MinMaxCurve startSize { get => _ps._startSize; set => _ps._startSize = value; }
            public MinMaxGradient startColor { get => _ps._startColor; set => _ps._startColor = value; }
            public MinMaxCurve gravityModifier { get => _ps._gravityModifier; set => _ps._gravityModifier = value; }
            public int maxParticles { get => _ps._maxParticles; set => _ps._maxParticles = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => _ps._simulationSpace; set => _ps._simulationSpace = value; }
            public ParticleSystemScalingMode scalingMode { get => _ps._scalingMode; set => _ps._scalingMode = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem _ps;
            internal EmissionModule(ParticleSystem ps) { _ps = ps; }

            public MinMaxCurve rateOverTime { get => _ps._rateOverTime; set => _ps._rateOverTime = value; }
            public void SetBursts(Burst[] bursts) => _ps._bursts = (Burst[])bursts.Clone();
        }

        public struct ShapeModule
        {
            readonly ParticleSystem _ps;
            internal ShapeModule(ParticleSystem ps) { _ps = ps; }

            public ParticleSystemShapeType shapeType { get => _ps._shapeType; set => _ps._shapeType = value; }
            public float angle { get => _ps._angle; set => _ps._angle = value; }
            public float radius { get => _ps._radius; set => _ps._radius = value; }
            public float radiusThickness { get => _ps._radiusThickness; set => _ps._radiusThickness = value; }
        }

        public struct SizeOverLifetimeModule
        {
            readonly ParticleSystem _ps;
            internal SizeOverLifetimeModule(ParticleSystem ps) { _ps = ps; }

            public bool enabled { get => _ps._sizeEnabled; set => _ps._sizeEnabled = value; }
            public MinMaxCurve size { get => _ps._size; set => _ps._size = value; }
        }

        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem _ps;
            internal ColorOverLifetimeModule(ParticleSystem ps) { _ps = ps; }

            public bool enabled { get => _ps._colorEnabled; set => _ps._colorEnabled = value; }
            public MinMaxGradient color { get => _ps._color; set => _ps._color = value; }
        }

        public struct MinMaxCurve
        {
            public float constantMin;
            public float constantMax;
            public float curveMultiplier;
            public AnimationCurve curve;

            public MinMaxCurve(float constant) : this(constant, constant) { }
            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; curveMultiplier = 0f; curve = null; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) { constantMin = constantMax = 0f; curveMultiplier = multiplier; this.curve = curve; }

            public float constant { get => constantMax; set => constantMin = constantMax = value; }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public Color colorMin;
            public Color colorMax;
            public Gradient gradient;

            public MinMaxGradient(Color color) : this(color, color) { }
            public MinMaxGradient(Color min, Color max) { colorMin = min; colorMax = max; gradient = null; }
            public MinMaxGradient(Gradient gradient) { colorMin = colorMax = Color.white; this.gradient = gradient; }

            public Color color { get => colorMax; set => colorMin = colorMax = value; }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        public struct Burst
        {
            public float time;
            public MinMaxCurve count;
            public int cycleCount;
            public float repeatInterval;

            public Burst(float time, MinMaxCurve count, int cycleCount, float repeatInterval)
            {
                this.time = time;
                this.count = count;
                this.cycleCount = cycleCount;
                this.repeatInterval = repeatInterval;
            }
        }

        public struct EmitParams
        {
            public Vector3 position { get; set; }
            public Color startColor { get; set; }
            public bool applyShapeToPosition { get; set; }
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; } = ParticleSystemRenderMode.Billboard;
        public float lengthScale { get; set; } = 2f;
    }
}
