// Stand-in for the Addressables asset database: builds the game's assets from JSON files (the Unity editor's asset files can't be used here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace UnityEngine.AddressableAssets
{
    /// <summary>
    /// Reads &lt;Addressables.AssetsRoot&gt;/&lt;address&gt;.json into a ScriptableObject
    /// (<c>{"type": "Full.Type.Name", "field": value}</c>) or a prefab built under EngineLoop.AssetRoot
    /// (<c>{"name", "active", "layer", "tag", "position", "rotation", "scale", "components": [{"type", fields}], "children"}</c>).
    /// Loaded assets are cached by address.
    /// </summary>
    public static class AssetReader
    {
        private const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        private static readonly JsonDocumentOptions options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };

        /// <summary>
        /// The asset at the address (cached), or null when there is no such file. Throws on malformed data.
        /// </summary>
        public static object Load(string address)
        {
            address = address.Replace('\\', '/');
            if (cache.TryGetValue(address, out var cached) && cached != null)
            {
                return cached;
            }
            string path = Path.Combine(Addressables.AssetsRoot, address + ".json");
            if (!File.Exists(path))
            {
                return null;
            }
            using var doc = JsonDocument.Parse(File.ReadAllText(path), options);
            var e = doc.RootElement;
            string name = address.Substring(address.LastIndexOf('/') + 1);
            if (!e.TryGetProperty("type", out var typeName))
            {
                return BuildPrefab(address, name, e);
            }
            // Like Unity, Awake/OnEnable come once the fields are loaded.
            var so = ScriptableObject.CreateWithoutMessages(ResolveType(typeName.GetString()));
            so.name = name;
            cache[address] = so;
            Fill(so, e, null);
            so.SendAwakeAndEnable();
            return so;
        }

        private static GameObject BuildPrefab(string address, string name, JsonElement e)
        {
            var pending = new List<(object, JsonElement)>();
            var root = BuildNode(e, EngineLoop.AssetRoot, name, pending);
            cache[address] = root;
            // Fields are filled once the whole hierarchy exists, so {"ref"} can point anywhere in it.
            foreach (var (target, json) in pending)
            {
                Fill(target, json, root);
            }
            return root;
        }

        private static GameObject BuildNode(JsonElement e, Transform parent, string name, List<(object, JsonElement)> pending)
        {
            var comps = e.TryGetProperty("components", out var c) ? c.EnumerateArray().ToList() : new List<JsonElement>();
            var types = comps.Select(x => ResolveType(x.GetProperty("type").GetString())).ToList();
            if (e.TryGetProperty("name", out var n))
            {
                name = n.GetString();
            }
            var go = types.Contains(typeof(RectTransform)) ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            go.transform.SetParent(parent, false);
            foreach (var p in e.EnumerateObject())
            {
                switch (p.Name)
                {
                    case "active": go.SetActive(p.Value.GetBoolean()); break;
                    case "layer": go.layer = p.Value.GetInt32(); break;
                    case "tag": go.tag = p.Value.GetString(); break;
                    case "name": case "components": case "children": break;
                    default:
                        if (!SetTransform(go.transform, p.Name, p.Value))
                        {
                            throw new FormatException($"Unknown prefab key '{p.Name}' on '{name}'");
                        }
                        break;
                }
            }
            var claimed = new List<Component>();
            for (int i = 0; i < comps.Count; i++)
            {
                // A component already added through [RequireComponent] is reused rather than added twice.
                Component comp = typeof(Transform).IsAssignableFrom(types[i]) ? go.transform
                    : go.GetComponents<Component>().FirstOrDefault(x => x.GetType() == types[i] && !claimed.Contains(x)) ?? go.AddComponent(types[i]);
                claimed.Add(comp);
                pending.Add((comp, comps[i]));
            }
            if (e.TryGetProperty("children", out var children))
            {
                foreach (var child in children.EnumerateArray())
                {
                    BuildNode(child, go.transform, "GameObject", pending);
                }
            }
            return go;
        }

        /// <summary>position/rotation/scale on a prefab node or Transform entry set the local values.</summary>
        private static bool SetTransform(Transform t, string key, JsonElement v)
        {
            switch (key)
            {
                case "position": t.localPosition = (Vector3)Convert(v, typeof(Vector3), null); return true;
                case "rotation": t.localRotation = (Quaternion)Convert(v, typeof(Quaternion), null); return true;
                case "scale": t.localScale = (Vector3)Convert(v, typeof(Vector3), null); return true;
                default: return false;
            }
        }

        /// <summary>Sets each JSON key on the object's serialized field (or, failing that, its public settable property).</summary>
        private static void Fill(object target, JsonElement e, GameObject root)
        {
            foreach (var p in e.EnumerateObject())
            {
                if (p.Name == "type" || (target is Transform t && SetTransform(t, p.Name, p.Value)))
                {
                    continue;
                }
                var field = FindField(target.GetType(), p.Name);
                if (field != null)
                {
                    field.SetValue(target, Convert(p.Value, field.FieldType, root));
                    continue;
                }
                // Falls back to a public settable property, which Unity's serializer never does:
                // Unity fills fields only, so a key that works here may not match any serialized
                // data in Unity.
                var prop = target.GetType().GetProperty(p.Name, BindingFlags.Instance | BindingFlags.Public);
                if (prop?.SetMethod == null || !prop.SetMethod.IsPublic)
                {
                    throw new FormatException($"{target.GetType().FullName} has no serialized field '{p.Name}'");
                }
                prop.SetValue(target, Convert(p.Value, prop.PropertyType, root));
            }
        }

        /// <summary>Unity's rules: public or [SerializeField]/[SerializeReference] instance fields, and [field: SerializeField] properties by name; readonly fields are not serialized.</summary>
        private static FieldInfo FindField(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var f = t.GetField(name, Declared);
                if (f != null && !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField)) || f.IsDefined(typeof(SerializeReference))))
                {
                    return f;
                }
                f = t.GetField($"<{name}>k__BackingField", Declared);
                if (f != null && !f.IsInitOnly && f.IsDefined(typeof(SerializeField)))
                {
                    return f;
                }
            }
            return null;
        }

        private static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                foreach (var f in t.GetFields(Declared))
                {
                    if (FindField(type, f.Name.StartsWith('<') ? f.Name[1..f.Name.IndexOf('>')] : f.Name) == f)
                    {
                        yield return f;
                    }
                }
            }
        }

        private static float F(JsonElement a, int i) => a.GetArrayLength() > i ? a[i].GetSingle() : 0f;

        private static object Convert(JsonElement v, Type t, GameObject root)
        {
            if (v.ValueKind == JsonValueKind.Null)
            {
                // A JSON null leaves any reference-type field null here, even a string or a plain
                // [Serializable] class. Unity's serializer loads those as an empty string or a
                // fresh instance, and only UnityEngine.Object and [SerializeReference] fields can
                // be null there.
                return t.IsValueType ? Activator.CreateInstance(t) : null;
            }
            if (t == typeof(string))
            {
                return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
            }
            if (t.IsEnum)
            {
                return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString(), true) : Enum.ToObject(t, v.GetInt64());
            }
            if (t == typeof(bool))
            {
                return v.GetBoolean();
            }
            if (t.IsPrimitive || t == typeof(decimal))
            {
                return System.Convert.ChangeType(t == typeof(float) || t == typeof(double) ? v.GetDouble() : v.GetDecimal(), t, CultureInfo.InvariantCulture);
            }
            if (v.ValueKind == JsonValueKind.Array && (t == typeof(Vector2) || t == typeof(Vector3) || t == typeof(Vector4) || t == typeof(Quaternion) || t == typeof(Color)))
            {
                if (t == typeof(Vector2)) return new Vector2(F(v, 0), F(v, 1));
                if (t == typeof(Vector3)) return new Vector3(F(v, 0), F(v, 1), F(v, 2));
                if (t == typeof(Vector4)) return new Vector4(F(v, 0), F(v, 1), F(v, 2), F(v, 3));
                if (t == typeof(Color)) return new Color(F(v, 0), F(v, 1), F(v, 2), v.GetArrayLength() > 3 ? F(v, 3) : 1f);
                return v.GetArrayLength() > 3 ? new Quaternion(F(v, 0), F(v, 1), F(v, 2), F(v, 3)) : Quaternion.Euler(F(v, 0), F(v, 1), F(v, 2));
            }
            if (v.ValueKind == JsonValueKind.Array && t == typeof(Vector2Int))
            {
                return new Vector2Int(v[0].GetInt32(), v[1].GetInt32());
            }
            if (v.ValueKind == JsonValueKind.Array && t == typeof(Vector3Int))
            {
                return new Vector3Int(v[0].GetInt32(), v[1].GetInt32(), v[2].GetInt32());
            }
            if (t == typeof(Color) && v.ValueKind == JsonValueKind.String)
            {
                // "#RRGGBB" or "#RRGGBBAA"
                string hex = v.GetString().TrimStart('#');
                float Byte(int i) => hex.Length > i ? int.Parse(hex.Substring(i, 2), NumberStyles.HexNumber) / 255f : 1f;
                return new Color(Byte(0), Byte(2), Byte(4), Byte(6));
            }
            if (typeof(AssetReference).IsAssignableFrom(t))
            {
                return Activator.CreateInstance(t, v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetProperty("asset").GetString());
            }
            if (typeof(Object).IsAssignableFrom(t))
            {
                return v.TryGetProperty("ref", out var r) ? ResolveRef(root, r.GetString(), t) : LoadReference(v.GetProperty("asset").GetString(), t);
            }
            if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
            {
                var elementType = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var items = v.EnumerateArray().Select(x => Convert(x, elementType, root)).ToList();
                if (t.IsArray)
                {
                    var array = Array.CreateInstance(elementType, items.Count);
                    for (int i = 0; i < items.Count; i++)
                    {
                        array.SetValue(items[i], i);
                    }
                    return array;
                }
                var list = (IList)Activator.CreateInstance(t);
                items.ForEach(x => list.Add(x));
                return list;
            }
            // A [Serializable] class or struct; a "type" key ([SerializeReference]) picks the runtime type.
            var type = v.ValueKind == JsonValueKind.Object && v.TryGetProperty("type", out var tn) ? ResolveType(tn.GetString()) : t;
            object instance = type.IsValueType || type.GetConstructor(Declared, Type.EmptyTypes) != null
                ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
            if (v.ValueKind == JsonValueKind.Object)
            {
                Fill(instance, v, root);
            }
            else
            {
                // Shorthand for a type with one serialized field, e.g. an ItemID written as 5 instead of {"id": 5}.
                var only = SerializedFields(type).Single();
                only.SetValue(instance, Convert(v, only.FieldType, root));
            }
            return instance;
        }

        /// <summary>
        /// {"asset": address}: the asset at the address, or, when there is no such file, a blank placeholder of the
        /// field's type named after the address (how sprites, materials, meshes and clips are given).
        /// </summary>
        private static object LoadReference(string address, Type t)
        {
            var asset = Load(address);
            if (asset == null)
            {
                string name = address.Substring(address.LastIndexOf('/') + 1);
                Object blank;
                if (typeof(ScriptableObject).IsAssignableFrom(t))
                {
                    blank = ScriptableObject.CreateInstance(t);
                }
                else if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
                {
                    var go = new GameObject(name);
                    go.transform.SetParent(EngineLoop.AssetRoot, false);
                    if (typeof(Component).IsAssignableFrom(t) && !typeof(Transform).IsAssignableFrom(t))
                    {
                        go.AddComponent(t);
                    }
                    blank = go;
                }
                else
                {
                    blank = (Object)Activator.CreateInstance(t, true);
                }
                blank.name = name;
                cache[address.Replace('\\', '/')] = blank;
                asset = blank;
            }
            return Adapt(asset, t);
        }

        /// <summary>A GameObject given for a Transform or component field becomes its transform or component.</summary>
        private static object Adapt(object o, Type t)
        {
            if (o is GameObject go && t != typeof(GameObject) && typeof(Component).IsAssignableFrom(t))
            {
                o = typeof(Transform).IsAssignableFrom(t) ? go.transform : go.GetComponent(t);
            }
            return t.IsInstanceOfType(o) ? o : null;
        }

        /// <summary>{"ref": "Child/Grandchild[:Type]"}: an object or component inside the prefab being built ("" or "." is the root).</summary>
        private static object ResolveRef(GameObject root, string spec, Type t)
        {
            int colon = spec.IndexOf(':');
            string path = colon < 0 ? spec : spec.Substring(0, colon);
            var node = root.transform;
            foreach (var part in path.Split('/', StringSplitOptions.RemoveEmptyEntries).Where(x => x != "."))
            {
                var next = Enumerable.Range(0, node.childCount).Select(node.GetChild).FirstOrDefault(x => x.name == part);
                node = next ?? throw new FormatException($"No child '{part}' for ref '{spec}' in prefab '{root.name}'");
            }
            if (colon < 0)
            {
                return Adapt(node.gameObject, t);
            }
            string typeName = spec.Substring(colon + 1);
            return typeName == "GameObject" ? node.gameObject
                : node.GetComponents<Component>().FirstOrDefault(x => x.GetType().Name == typeName || x.GetType().FullName == typeName)
                ?? throw new FormatException($"No component '{typeName}' for ref '{spec}' in prefab '{root.name}'");
        }

        private static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        /// <summary>A full type name (nested types with '+') over all loaded assemblies; a unique short name also works.</summary>
        public static Type ResolveType(string name)
        {
            if (types.TryGetValue(name, out var type))
            {
                return type;
            }
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            type = Type.GetType(name) ?? assemblies.Select(a => a.GetType(name)).FirstOrDefault(x => x != null);
            if (type == null)
            {
                var matches = assemblies.SelectMany(Types).Where(x => x.Name == name).ToList();
                type = matches.Count == 1 ? matches[0] : throw new FormatException($"Unknown or ambiguous type '{name}'");
            }
            return types[name] = type;
        }

        private static IEnumerable<Type> Types(Assembly a)
        {
            try
            {
                return a.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(x => x != null);
            }
        }
    }
}
