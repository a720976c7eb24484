// Stand-in for UnityEngine (Unity engine), written for this project: tags and layers from ProjectSettings/TagManager.json, beside Unity's built-in ones.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine.StandIn
{
    internal static class ProjectSettings
    {
        static HashSet<string> tags;
        static Dictionary<string, int> layers;

        static void Load()
        {
            if (tags != null) return;
            tags = new HashSet<string> { "Untagged", "Respawn", "Finish", "EditorOnly", "MainCamera", "Player", "GameController" };
            layers = new Dictionary<string, int> { ["Default"] = 0, ["TransparentFX"] = 1, ["Ignore Raycast"] = 2, ["Water"] = 4, ["UI"] = 5 };
            string path = Path.Combine(Engine.ProjectRoot, "ProjectSettings", "TagManager.json");
            if (!File.Exists(path)) return;
            using var doc = JsonDocument.Parse(File.ReadAllText(path));
            if (doc.RootElement.TryGetProperty("tags", out var t))
                foreach (var e in t.EnumerateArray()) tags.Add(e.GetString());
            if (doc.RootElement.TryGetProperty("layers", out var l))
                foreach (var p in l.EnumerateObject()) layers[p.Value.GetString()] = int.Parse(p.Name);
        }

        internal static void CheckTag(string tag)
        {
            Load();
            if (tag == null || !tags.Contains(tag)) throw new UnityException("Tag: " + tag + " is not defined.");
        }

        internal static int NameToLayer(string name)
        {
            Load();
            return name != null && layers.TryGetValue(name, out int l) ? l : -1;
        }

        internal static void Clear() { tags = null; layers = null; }
    }
}
