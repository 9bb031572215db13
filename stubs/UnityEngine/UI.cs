// Stand-in for UnityEngine.UI (Unity's uGUI package): the components the game's menus hold - Graphic, Image,
// RawImage, Text, Selectable, Button, Toggle. They are MonoBehaviours as in Unity (Graphic : UIBehaviour :
// MonoBehaviour), so GetComponent/AddComponent and the placeholders work on them. Nothing is drawn; what the game
// reads back keeps its state: Text.text, Graphic.color, Image.sprite/fillAmount, RawImage.texture.
// Button.onClick.Invoke() reaches the listeners; Toggle.isOn fires onValueChanged when it changes. An instantiated
// copy gets events of its own, as Unity's copy does not carry the original's run-time listeners.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        Color m_Color = Color.white;
        public virtual Color color { get => m_Color; set => m_Color = value; }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        float m_FillAmount = 1f;
        public Sprite sprite { get; set; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Text : MaskableGraphic
    {
        string m_Text = "";
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
    }

    public class Selectable : UIBehaviour { }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        internal override void ResetForClone(GameObject owner)
        {
            base.ResetForClone(owner);
            m_OnClick = new ButtonClickedEvent();
        }
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }

        bool m_IsOn = true;
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public bool isOn { get => m_IsOn; set => Set(value); }

        void Set(bool value)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            onValueChanged.Invoke(value);
        }

        internal override void ResetForClone(GameObject owner)
        {
            base.ResetForClone(owner);
            onValueChanged = new ToggleEvent();
        }
    }
}
