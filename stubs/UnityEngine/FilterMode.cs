// Stand-in for UnityEngine (Unity engine), written for this project: texture filtering modes.
namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
}
