// Stand-in for UnityEngine (Unity engine), written for this project: a sprite asset (name only; images are never decoded).
namespace UnityEngine
{
    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { name = texture != null ? texture.name : "" };
    }
}
