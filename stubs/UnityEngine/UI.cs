// Stand-in for the Unity engine's UI and event system (UnityEngine.UI, UnityEngine.EventSystems,
// UnityEngine.Events): components that hold what the scripts set; the host delivers the pointer.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke()
        {
            foreach (var listener in listeners.ToArray())
            {
                listener();
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        Material mat;
        public Color color { get; set; } = Color.white;
        /// <summary>
        /// With nothing set this is null, where Unity's Graphic gives its default material;
        /// materialForRendering also skips the modifiers, such as masks, that can swap it in Unity.
        /// </summary>
        public virtual Material material { get => mat; set => mat = value; }
        public Material materialForRendering => material;
    }

    public class Image : Graphic { }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
    }

    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : Events.UnityEvent { }
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        /// <summary>Host side: true while the pointer is on a UI object.</summary>
        public static bool pointerOverUI;
        public static EventSystem current { get; private set; }
        void OnEnable() => current = this;
        public bool IsPointerOverGameObject() => pointerOverUI;
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }

    public class BaseEventData { }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
    }
}
