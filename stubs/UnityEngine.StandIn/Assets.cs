// Stand-in for UnityEngine (Unity engine), written for this project: Resources loading from the project's Resources folder:
// JSON ScriptableObjects and prefabs (templates outside the scene), WAV clips, PNG sprites, placeholder shaders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace UnityEngine.StandIn
{
    internal static class Assets
    {
        static readonly string[] extensions = { ".json", ".wav", ".png" };
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        static string Root => Path.Combine(Engine.ProjectRoot, "Resources");

        internal static void Clear() { cache.Clear(); shaders.Clear(); }

        internal static Object Load(string path, Type type)
        {
            foreach (var ext in extensions)
            {
                if (!Fits(ext, type) || !File.Exists(Path.Combine(Root, path + ext))) continue;
                var obj = As(LoadFile(path, ext), type);
                if (obj != null) return obj;
            }
            return null;
        }

        internal static List<Object> LoadAll(string folder, Type type)
        {
            var result = new List<Object>();
            string dir = Path.Combine(Root, folder);
            if (!Directory.Exists(dir)) return result;
            var files = new List<string>(Directory.GetFiles(dir, "*", SearchOption.AllDirectories));
            files.Sort(StringComparer.Ordinal);
            foreach (var file in files)
            {
                string ext = Path.GetExtension(file);
                if (Array.IndexOf(extensions, ext) < 0 || !Fits(ext, type)) continue;
                string rel = Path.GetRelativePath(Root, file).Replace('\\', '/');
                var obj = As(LoadFile(rel.Substring(0, rel.Length - ext.Length), ext), type);
                if (obj != null) result.Add(obj);
            }
            return result;
        }

        static bool Fits(string ext, Type type) =>
            ext == ".wav" ? type.IsAssignableFrom(typeof(AudioClip)) : ext == ".png" ? type.IsAssignableFrom(typeof(Sprite)) : true;

        // A prefab asked for as a component type gives that component of its root.
        static Object As(Object obj, Type type)
        {
            if (type.IsInstanceOfType(obj)) return obj;
            if (obj is GameObject go && typeof(Component).IsAssignableFrom(type)) return FirstOf(go, type);
            return null;
        }

        static Component FirstOf(GameObject go, Type type)
        {
            foreach (var c in go.components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        static Object LoadFile(string path, string ext)
        {
            if (cache.TryGetValue(path + ext, out var cached)) return cached;
            string file = Path.Combine(Root, path + ext);
            string name = Path.GetFileName(path);
            Object obj;
            // A WAV becomes a clip with only a name and a length, and a PNG becomes a sprite with
            // only a name. Unity also loads the samples and the pixels.
            if (ext == ".wav") obj = new AudioClip { name = name, length = WavLength(file) };
            else if (ext == ".png") obj = new Sprite { name = name };
            else
            {
                using var doc = JsonDocument.Parse(File.ReadAllText(file));
                var json = doc.RootElement;
                if (json.TryGetProperty("type", out var typeName))
                {
                    var so = ScriptableObject.CreateInstance(FindType(typeName.GetString(), typeof(ScriptableObject), file));
                    so.name = name;
                    cache[path + ext] = so;
                    Fill(so, json, null, file);
                    return so;
                }
                var fills = new List<(object, JsonElement)>();
                var root = Build(json, name, fills, file);
                cache[path + ext] = root;
                foreach (var (target, e) in fills) Fill(target, e, root, file);
                return root;
            }
            return cache[path + ext] = obj;
        }

        // Seconds of sound: the data chunk's size over the byte rate of the fmt chunk.
        static float WavLength(string file)
        {
            // Only the first 4096 bytes are read, so a data chunk that starts later gives a length
            // of 0. Unity reports the clip's real length.
            var b = new byte[4096];
            int n;
            using (var s = File.OpenRead(file)) n = s.Read(b, 0, b.Length);
            int byteRate = 0;
            for (int pos = 12; pos + 8 <= n;)
            {
                string id = System.Text.Encoding.ASCII.GetString(b, pos, 4);
                int size = BitConverter.ToInt32(b, pos + 4);
                if (id == "fmt " && pos + 20 <= n) byteRate = BitConverter.ToInt32(b, pos + 16);
                if (id == "data") return byteRate > 0 ? (float)((double)(uint)size / byteRate) : 0f;
                pos += 8 + size + (size & 1);
            }
            return 0f;
        }

        // ---- prefabs ----
        static GameObject Build(JsonElement e, string defaultName, List<(object, JsonElement)> fills, string file)
        {
            var go = new GameObject(e.TryGetProperty("name", out var n) ? n.GetString() : defaultName, false);
            if (e.TryGetProperty("layer", out var layer))
            {
                int l = layer.ValueKind == JsonValueKind.Number ? layer.GetInt32() : LayerMask.NameToLayer(layer.GetString());
                if (l < 0) Debug.LogWarning(file + ": layer " + layer + " is not defined");
                go.layer = Math.Max(l, 0);
            }
            if (e.TryGetProperty("tag", out var tag)) go.tag = tag.GetString();
            if (e.TryGetProperty("active", out var active)) go.m_Active = active.GetBoolean();
            if (e.TryGetProperty("components", out var comps))
                foreach (var c in comps.EnumerateArray())
                {
                    string typeName = c.GetProperty("type").GetString();
                    var comp = typeName == "RectTransform" ? World.MakeRectTransform(go)
                        : typeName == "Transform" ? go.transform : go.AddComponent(FindType(typeName, typeof(Component), file));
                    fills.Add((comp, c));
                }
            var t = go.transform;
            if (e.TryGetProperty("position", out var pos)) t.localPosition = (Vector3)Convert(pos, typeof(Vector3), null, file);
            if (e.TryGetProperty("rotation", out var rot)) t.localRotation = Quaternion.Euler(0f, 0f, rot.GetSingle());
            if (e.TryGetProperty("scale", out var scale)) t.localScale = (Vector3)Convert(scale, typeof(Vector3), null, file);
            if (e.TryGetProperty("children", out var children))
                foreach (var ce in children.EnumerateArray())
                {
                    var child = Build(ce, "GameObject", fills, file).transform;
                    child.m_Parent = t;
                    t.children.Add(child);
                }
            return go;
        }

        // ---- JSON to fields ----
        static void Fill(object target, JsonElement e, GameObject root, string file)
        {
            Type type = target.GetType();
            foreach (var p in e.EnumerateObject())
            {
                if (p.Name == "type") continue;
                var f = FindField(type, p.Name);
                if (f != null) { f.SetValue(target, Convert(p.Value, f.FieldType, root, file)); continue; }
                var prop = type.GetProperty(p.Name, BindingFlags.Instance | BindingFlags.Public);
                if (prop != null && prop.CanWrite) { prop.SetValue(target, Convert(p.Value, prop.PropertyType, root, file)); continue; }
                Debug.LogWarning(file + ": " + type.Name + " has no serialized field " + p.Name);
            }
        }

        static FieldInfo FindField(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                var f = t.GetField(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f != null) return Cloner.IsSerialized(f) ? f : null;
            }
            return null;
        }

        static object Convert(JsonElement e, Type t, GameObject root, string file)
        {
            if (e.ValueKind == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
            if (t == typeof(bool)) return e.GetBoolean();
            if (t == typeof(int)) return e.TryGetInt32(out int i) ? i : (int)Math.Round(e.GetDouble());
            if (t == typeof(float)) return e.GetSingle();
            if (t == typeof(double)) return e.GetDouble();
            if (t == typeof(long)) return e.GetInt64();
            if (t.IsEnum) return e.ValueKind == JsonValueKind.String ? Enum.Parse(t, e.GetString()) : Enum.ToObject(t, e.GetInt32());
            if (t == typeof(LayerMask))
            {
                if (e.ValueKind == JsonValueKind.Number) return (LayerMask)e.GetInt32();
                var names = new List<string>();
                foreach (var n in e.EnumerateArray()) names.Add(n.GetString());
                return (LayerMask)LayerMask.GetMask(names.ToArray());
            }
            if (typeof(Object).IsAssignableFrom(t)) return Reference(e.GetString(), t, root, file);
            if (t.IsArray)
            {
                var et = t.GetElementType();
                var arr = Array.CreateInstance(et, e.GetArrayLength());
                int k = 0;
                foreach (var x in e.EnumerateArray()) arr.SetValue(Convert(x, et, root, file), k++);
                return arr;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var x in e.EnumerateArray()) list.Add(Convert(x, t.GetGenericArguments()[0], root, file));
                return list;
            }
            object obj = t == typeof(Color) ? new Color(0f, 0f, 0f, 1f) : Cloner.New(t);
            Fill(obj, e, root, file);
            return obj;
        }

        // "./Child/Path" (or ".") inside the prefab, else a Resources path.
        static Object Reference(string s, Type t, GameObject root, string file)
        {
            Object found;
            if (s == "." || s.StartsWith("./"))
            {
                var tr = root == null ? null : s == "." ? root.transform : root.transform.Find(s.Substring(2));
                found = tr == null ? null : t == typeof(GameObject) ? tr.m_GameObject : FirstOf(tr.m_GameObject, t);
            }
            else found = Load(s, t);
            if (found == null) Debug.LogWarning(file + ": no " + t.Name + " at " + s);
            return found;
        }

        // A class by its short name: project classes (global namespace) first, then the stand-in's own.
        internal static Type FindType(string name, Type baseType, string file)
        {
            if (types.TryGetValue(name, out var found) && baseType.IsAssignableFrom(found)) return found;
            for (int pass = 0; pass < 2 && found == null; pass++)
            {
                if (pass == 1)
                    foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                        foreach (var an in asm.GetReferencedAssemblies())
                            try { Assembly.Load(an); } catch (Exception) { }
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (asm.IsDynamic) continue;
                    Type[] all;
                    try { all = asm.GetTypes(); } catch (ReflectionTypeLoadException ex) { all = ex.Types; }
                    foreach (var t in all)
                    {
                        if (t == null || t.Name != name || t.IsNested || t.IsAbstract || !baseType.IsAssignableFrom(t)) continue;
                        if (t.Namespace == null) { found = t; break; }
                        if (found == null) found = t;
                    }
                    if (found != null && found.Namespace == null) break;
                }
            }
            if (found == null) throw new InvalidOperationException(file + ": no class " + name);
            return types[name] = found;
        }

        // ---- shaders ----
        internal static Shader FindShader(string name)
        {
            if (shaders.Count == 0)
            {
                shaders["Sprites/Default"] = new Shader { name = "Sprites/Default" };
                string dir = Path.Combine(Root, "Shaders");
                if (Directory.Exists(dir))
                    foreach (var f in Directory.GetFiles(dir, "*.shader"))
                    {
                        var m = Regex.Match(File.ReadAllText(f), "Shader\\s+\"([^\"]+)\"");
                        // Each shader found here is only a named placeholder with no program
                        // behind it. Unity's Shader.Find gives the compiled shader.
                        if (m.Success) shaders[m.Groups[1].Value] = new Shader { name = m.Groups[1].Value };
                    }
            }
            return shaders.TryGetValue(name, out var s) ? s : null;
        }
    }
}
