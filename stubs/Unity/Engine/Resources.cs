// Stand-in for UnityEngine.Resources: Load reads "Resources/<path>.json" next to the program. Only
// ScriptableObject assets exist: the JSON fills the instance's fields with JsonUtility's rules, a
// ScriptableObject-typed field (or array/List of them) holds nested objects that become new instances
// ("$type": "Full.Type.Name" picks a subclass), other Object references stay null. A missing file
// (or any other asset type, e.g. a Material) gives null. Loaded assets are cached per path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> _cache = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (_cache.TryGetValue(path, out Object cached) && cached != null && systemTypeInstance.IsInstanceOfType(cached))
            {
                return cached;
            }
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
            if (!typeof(ScriptableObject).IsAssignableFrom(systemTypeInstance) || !File.Exists(file))
            {
                return null;
            }
            var options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
            using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), options);
            var asset = (Object)JsonFields.Read(doc.RootElement, systemTypeInstance, null, true);
            if (asset != null)
            {
                asset.name = Path.GetFileName(path);
                _cache[path] = asset;
            }
            return asset;
        }
    }
}
