// Stand-in for UnityEngine (Unity engine), written for this project: a material; keeps its shader and properties only.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }

        public Texture mainTexture { get => properties.TryGetValue("_MainTex", out var t) ? t as Texture : null; set => properties["_MainTex"] = value; }
        public void SetTexture(string name, Texture value) { properties[name] = value; }
        public void SetColor(string name, Color value) { properties[name] = value; }
        public void SetFloat(string name, float value) { properties[name] = value; }
    }
}
