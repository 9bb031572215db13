// Stand-in for the UI-side engine types of UnityEngine: Canvas, CanvasGroup, Sprite, Texture and RenderTexture.
// Plain state holders: nothing is drawn. CanvasGroup keeps alpha (clamped to 0..1), interactable and blocksRaycasts
// as the game sets them; textures and sprites are blank placeholders.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
    }

    public sealed class CanvasGroup : Behaviour
    {
        float m_Alpha = 1f;
        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public class Texture : Object
    {
        protected Texture() { }
        public int width { get; protected set; } = 64;
        public int height { get; protected set; } = 64;
    }

    public class RenderTexture : Texture
    {
        internal RenderTexture() { }
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    }

    public sealed class Sprite : Object
    {
        internal Sprite() { }
    }
}
