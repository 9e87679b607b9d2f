// Stand-in for UnityEngine's Shader, Material, MaterialPropertyBlock, Renderer and MeshRenderer:
// property values are kept by property id, nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();

        /// <summary>The same id for the same name, for the whole run.</summary>
        public static int PropertyToID(string name)
        {
            lock (_ids)
            {
                if (!_ids.TryGetValue(name, out int id)) _ids[name] = id = _ids.Count + 1;
                return id;
            }
        }

        /// <summary>Any name is found; one Shader object per name.</summary>
        public static Shader Find(string name)
        {
            if (!_shaders.TryGetValue(name, out var shader)) _shaders[name] = shader = new Shader { name = name };
            return shader;
        }
    }

    public class Material : Object
    {
        static readonly int BaseColor = Shader.PropertyToID("_BaseColor");
        static readonly int BaseMap = Shader.PropertyToID("_BaseMap");
        readonly Dictionary<int, object> _values;

        public Material(Shader shader)
        {
            this.shader = shader;
            _values = new Dictionary<int, object>();
        }

        public Shader shader { get; set; }
        public Color color { get => GetColor(BaseColor); set => SetColor(BaseColor, value); }
        public Texture mainTexture { get => Get<Texture>(BaseMap, null); set => _values[BaseMap] = value; }

        public bool HasProperty(int nameID) => _values.ContainsKey(nameID);
        public void SetColor(int nameID, Color value) => _values[nameID] = value;
        public Color GetColor(int nameID) => Get(nameID, Color.white);
        public Vector4 GetVector(int nameID) => Get(nameID, default(Vector4));

        T Get<T>(int id, T fallback) => _values.TryGetValue(id, out object v) && v is T t ? t : fallback;
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, object> Values = new Dictionary<int, object>();

        public void Clear() => Values.Clear();
        public void SetColor(int nameID, Color value) => Values[nameID] = value;
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) => Values[nameID] = value;
    }

    public class Renderer : Component
    {
        Dictionary<int, object> _block;

        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        public bool receiveShadows { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        /// <summary>Nothing is culled here: every renderer counts as seen by a camera.</summary>
        public bool isVisible => true;

        /// <summary>Replaces the block's contents with this renderer's overrides.</summary>
        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.Clear();
            if (_block != null) foreach (var kv in _block) properties.Values[kv.Key] = kv.Value;
        }

        /// <summary>Keeps a copy of the block (null clears the overrides).</summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties) =>
            _block = properties == null ? null : new Dictionary<int, object>(properties.Values);
    }

    public class MeshRenderer : Renderer
    {
    }
}
