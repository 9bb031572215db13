// Stand-in for UnityEngine.EventSystems: UIBehaviour (the base of the UI components) and EventSystem. There is no
// pointer input: EventSystem.current is the enabled EventSystem of the scene, made on first use when the scene has
// none, and IsPointerOverGameObject answers pointerOverUI (false unless a test sets it).
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour
    {
        static EventSystem s_Current;

        public static EventSystem current
        {
            get
            {
                if (s_Current == null) s_Current = FindObjectOfType<EventSystem>() ?? new GameObject("EventSystem").AddComponent<EventSystem>();
                return s_Current;
            }
        }

        /// <summary>Stand-in only: whether the pointer is over a UI element (set by tests).</summary>
        public bool pointerOverUI { get; set; }

        public bool IsPointerOverGameObject() => pointerOverUI;

        void OnEnable() { s_Current = this; }
        void OnDisable() { if (s_Current == this) s_Current = null; }
    }
}
