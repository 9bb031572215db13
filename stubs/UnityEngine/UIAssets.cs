// Stand-in for the UI-side engine types of UnityEngine: Canvas, CanvasGroup, Sprite, Texture and RenderTexture.
// Plain state holders: nothing is drawn. CanvasGroup keeps alpha (clamped to 0..1) as the game sets it; textures and
// sprites are blank placeholders.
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
    }

    public class Texture : Object
    {
        protected Texture() { }
    }

    public class RenderTexture : Texture
    {
        internal RenderTexture() { }
    }

    public sealed class Sprite : Object
    {
        internal Sprite() { }
    }
}
