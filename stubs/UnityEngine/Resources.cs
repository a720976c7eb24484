// Stand-in for UnityEngine (Unity engine), written for this project: assets loaded by path from the project's Resources folder (see StandIn.Assets).
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => Assets.Load(path, typeof(T)) as T;
        public static T[] LoadAll<T>(string path) where T : Object
        {
            var all = Assets.LoadAll(path, typeof(T));
            var result = new T[all.Count];
            for (int i = 0; i < all.Count; i++) result[i] = (T)all[i];
            return result;
        }
    }
}
