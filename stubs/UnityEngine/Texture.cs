// Stand-in for UnityEngine (Unity engine), written for this project: the base of textures; keeps its state only.
namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }
}
