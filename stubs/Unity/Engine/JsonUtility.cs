// Stand-in for UnityEngine.JsonUtility, with Unity's field rules: public and [SerializeField] fields
// (not static, readonly or [NonSerialized]) of primitives, strings, enums (as numbers), structs such as
// Vector3 and Color ({"x":..}), [Serializable] classes, arrays and List<T>. Object references are not
// written. JsonFields also reads asset files for Resources.Load (see there).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return "";
            }
            var stream = new MemoryStream();
            var options = new JsonWriterOptions { Indented = prettyPrint, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
            using (var writer = new Utf8JsonWriter(stream, options))
            {
                JsonFields.Write(writer, obj, obj.GetType());
            }
            return System.Text.Encoding.UTF8.GetString(stream.ToArray());
        }

        public static T FromJson<T>(string json)
        {
            using JsonDocument doc = JsonDocument.Parse(json);
            if (doc.RootElement.ValueKind != JsonValueKind.Object)
            {
                throw new ArgumentException("JSON must represent an object type.");
            }
            // A T derived from Object, such as a ScriptableObject or MonoBehaviour, comes back
            // null here because assets is false, unlike Unity, which throws an ArgumentException
            // and needs FromJsonOverwrite for such types.
            return (T)JsonFields.Read(doc.RootElement, typeof(T), null, false);
        }
    }

    internal static class JsonFields
    {
        static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();

        static FieldInfo[] FieldsOf(Type type)
        {
            if (!_fields.TryGetValue(type, out FieldInfo[] fields))
            {
                var list = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && Cloner.IsData(f.FieldType))
                        {
                            list.Add(f);
                        }
                    }
                }
                _fields[type] = fields = list.ToArray();
            }
            return fields;
        }

        internal static void Write(Utf8JsonWriter w, object value, Type type)
        {
            if (type == typeof(string))
            {
                w.WriteStringValue((string)value ?? "");
            }
            else if (type == typeof(bool))
            {
                w.WriteBooleanValue((bool)value);
            }
            else if (type.IsEnum || type.IsPrimitive && type != typeof(float) && type != typeof(double))
            {
                if (type == typeof(ulong))
                {
                    w.WriteNumberValue((ulong)value);
                }
                else
                {
                    w.WriteNumberValue(Convert.ToInt64(value));
                }
            }
            else if (type == typeof(float) || type == typeof(double))
            {
                // float.ToString gives the shortest text that reads back the same (0.8, not 0.800000011920929).
                string text = type == typeof(float) ? ((float)value).ToString(CultureInfo.InvariantCulture) : ((double)value).ToString(CultureInfo.InvariantCulture);
                w.WriteRawValue(double.IsFinite(Convert.ToDouble(value)) ? text : "0");
            }
            else if (value is IList list)
            {
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                w.WriteStartArray();
                foreach (object item in list)
                {
                    Write(w, item, element);
                }
                w.WriteEndArray();
            }
            else if (type.IsArray || typeof(IList).IsAssignableFrom(type))
            {
                w.WriteStartArray();
                w.WriteEndArray();
            }
            else
            {
                value ??= Activator.CreateInstance(type, true);
                w.WriteStartObject();
                foreach (FieldInfo f in FieldsOf(value.GetType()))
                {
                    // Fields that hold Object references are left out entirely, unlike Unity,
                    // which writes them as an object holding the referenced object's instance ID.
                    if (!typeof(Object).IsAssignableFrom(f.FieldType))
                    {
                        w.WritePropertyName(f.Name);
                        Write(w, f.GetValue(value), f.FieldType);
                    }
                }
                w.WriteEndObject();
            }
        }

        /// <summary>
        /// Reads a value of the type; objects fill <paramref name="existing"/> when given. With
        /// <paramref name="assets"/>, a ScriptableObject-typed value is a nested object made into a new
        /// instance (of the type named by "$type" if present); other Object references stay null.
        /// </summary>
        internal static object Read(JsonElement e, Type type, object existing, bool assets)
        {
            if (e.ValueKind == JsonValueKind.Null)
            {
                return type.IsValueType ? existing : null;
            }
            if (type == typeof(string))
            {
                return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
            }
            if (type == typeof(bool))
            {
                return e.ValueKind == JsonValueKind.True;
            }
            if (type.IsEnum)
            {
                return e.ValueKind == JsonValueKind.String ? Enum.Parse(type, e.GetString()) : Enum.ToObject(type, e.GetInt64());
            }
            if (type.IsPrimitive)
            {
                if (e.TryGetInt64(out long l))
                {
                    return Convert.ChangeType(l, type);
                }
                return e.TryGetUInt64(out ulong u) ? Convert.ChangeType(u, type) : Convert.ChangeType(e.GetDouble(), type);
            }
            if (type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = new List<object>();
                foreach (JsonElement item in e.EnumerateArray())
                {
                    items.Add(Read(item, element, null, assets));
                }
                IList result = type.IsArray ? Array.CreateInstance(element, items.Count) : (IList)Activator.CreateInstance(type);
                for (int i = 0; i < items.Count; i++)
                {
                    if (type.IsArray)
                    {
                        result[i] = items[i];
                    }
                    else
                    {
                        result.Add(items[i]);
                    }
                }
                return result;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                if (!assets || !typeof(ScriptableObject).IsAssignableFrom(type) || e.ValueKind != JsonValueKind.Object)
                {
                    return null;
                }
                if (e.TryGetProperty("$type", out JsonElement typeName))
                {
                    type = FindType(typeName.GetString()) ?? type;
                }
                if (type.IsAbstract)
                {
                    Debug.LogError($"Resources: no concrete type for a {type.Name} asset.");
                    return null;
                }
                existing = ScriptableObject.CreateInstance(type);
                if (e.TryGetProperty("name", out JsonElement name))
                {
                    ((Object)existing).name = name.GetString();
                }
            }
            object obj = existing ?? Activator.CreateInstance(type, true);
            foreach (FieldInfo f in FieldsOf(obj.GetType()))
            {
                if (e.TryGetProperty(f.Name, out JsonElement v))
                {
                    f.SetValue(obj, Read(v, f.FieldType, f.GetValue(obj), assets));
                }
            }
            return obj;
        }

        static Type FindType(string fullName)
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = a.GetType(fullName);
                if (t != null)
                {
                    return t;
                }
            }
            Debug.LogError($"Resources: unknown $type '{fullName}'.");
            return null;
        }
    }
}
