// Stand-in for UnityEngine.Sprite (Unity engine): a texture and a rect on it.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
            => new Sprite { texture = texture, rect = rect, name = texture != null ? texture.name : "" };
    }
}
