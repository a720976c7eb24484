// Stand-in for UnityEngine (Unity engine), written for this project: Resources loading from the project's Resources folder: JSON assets and prefabs, WAV, PNG, shaders.
using System;
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
    internal static class Assets
    {
        internal static Object Load(string path, Type type) => null;
        internal static List<Object> LoadAll(string path, Type type) => new List<Object>();
        internal static Shader FindShader(string name) => null;
        internal static void Clear() { }
    }
}
