// Stand-in for Unity's Instantiate copying: clones a GameObject hierarchy (or a ScriptableObject) with
// its field values, and points references into the original hierarchy at the matching clones.
// Copied: every non-static, non-readonly, non-[NonSerialized] field (any visibility, base classes
// too) of a data type: primitives, strings, enums, structs, UnityEngine.Object references, arrays and
// List<T> of those (new containers), and [Serializable] project classes (deep copies). Other fields
// (delegates, dictionaries, network variables, ...) keep the values the clone's constructor gave them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, bool> _isData = new Dictionary<Type, bool>();

        /// <summary>Clones the object; <paramref name="place"/> poses the root clone before it wakes.</summary>
        internal static Object Clone(Object original, Action<Transform> place)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original is Component oc ? oc.gameObject : original as GameObject;
            if (source == null)
            {
                Object copy;
                if (original is ScriptableObject)
                {
                    copy = ScriptableObject.CreateInstance(original.GetType());
                    CopyFields(original, copy, null);
                }
                else
                {
                    copy = original.ShallowCopy();
                }
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root = Build(source, null, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component && !(pair.Key is Transform))
                {
                    CopyFields(pair.Key, pair.Value, map);
                }
            }
            root.name = source.name + "(Clone)";
            place?.Invoke(root.transform);
            root._activeSelf = source._activeSelf;
            if (root.activeInHierarchy)
            {
                root.PropagateActive(true);
            }
            return map[original];
        }

        /// <summary>Creates the clone hierarchy without waking anything (the root starts inactive).</summary>
        static GameObject Build(GameObject src, GameObject parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, src.transform is RectTransform)
            {
                _activeSelf = parent != null && src._activeSelf,
                layer = src.layer,
                isStatic = src.isStatic,
                tag = src.tag,
            };
            Transform s = src.transform, t = go.transform;
            t.localPosition = s.localPosition;
            t.localRotation = s.localRotation;
            t.localScale = s.localScale;
            if (s is RectTransform sr && t is RectTransform tr)
            {
                tr.anchorMin = sr.anchorMin;
                tr.anchorMax = sr.anchorMax;
                tr.anchoredPosition = sr.anchoredPosition;
                tr.sizeDelta = sr.sizeDelta;
                tr.pivot = sr.pivot;
            }
            if (parent != null)
            {
                t._parent = parent.transform;
                parent.transform._children.Add(t);
            }
            map[src] = go;
            map[s] = t;
            for (int i = 1; i < src._components.Count; i++)
            {
                Component c = src._components[i];
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy._gameObject = go;
                if (c is Behaviour b)
                {
                    ((Behaviour)copy)._enabled = b._enabled;
                }
                go._components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in s._children)
            {
                Build(child.gameObject, go, map);
            }
            return go;
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (FieldInfo f in FieldsOf(src.GetType()))
            {
                f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
            }
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            // A null field stays null in the clone. Unity's serializer instead fills a null field
            // of a [Serializable] class with a new instance.
            if (v == null || v is string || v.GetType().IsValueType)
            {
                return v;
            }
            if (v is Object o)
            {
                return map != null && map.TryGetValue(o, out Object clone) ? clone : o;
            }
            if (v is Array a)
            {
                Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    copy.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                }
                return copy;
            }
            if (v is IList list)
            {
                var copy = (IList)Activator.CreateInstance(v.GetType());
                foreach (object item in list)
                {
                    copy.Add(CopyValue(item, map, depth));
                }
                return copy;
            }
            if (depth >= 10)
            {
                return null;
            }
            Type type = v.GetType();
            object obj = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);
            CopyFields(v, obj, map, depth + 1);
            return obj;
        }

        /// <summary>The copied fields of a type, up to the engine's own base classes.</summary>
        static FieldInfo[] FieldsOf(Type type)
        {
            if (!_fields.TryGetValue(type, out FieldInfo[] fields))
            {
                var list = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(object) && !IsEngineBase(t); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        // Visibility is not checked, so private fields without [SerializeField]
                        // are copied too. Unity's Instantiate carries over only public and
                        // [SerializeField] fields, leaving the others at their constructor values.
                        if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && IsData(f.FieldType))
                        {
                            list.Add(f);
                        }
                    }
                }
                _fields[type] = fields = list.ToArray();
            }
            return fields;
        }

        static bool IsEngineBase(Type t) =>
            t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) ||
            t == typeof(ScriptableObject) || t == typeof(Transform);

        /// <summary>Whether Unity's serializer would treat values of the type as data (see the file comment).</summary>
        internal static bool IsData(Type t)
        {
            if (_isData.TryGetValue(t, out bool data))
            {
                return data;
            }
            // Any value type counts as data here, including structs without [Serializable] and
            // Nullable types, which Unity's serializer skips.
            if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                data = true;
            }
            else if (t.IsArray)
            {
                data = t.GetArrayRank() == 1 && IsData(t.GetElementType());
            }
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                data = IsData(t.GetGenericArguments()[0]);
            }
            else
            {
                data = t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract &&
                       !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System");
            }
            return _isData[t] = data;
        }
    }
}
