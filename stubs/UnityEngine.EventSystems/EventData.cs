// Stand-in for the Unity engine (UnityEngine.EventSystems): event data passed to UI handlers.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { currentEventSystem = eventSystem; }
        public EventSystem currentEventSystem { get; }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public InputButton button;
        public Vector2 position;
        public Vector2 scrollDelta;
        public int clickCount;
        public bool useDragThreshold = true;
        /// <summary>
        /// Settable here; Unity derives it, read-only, from the press raycast.
        /// </summary>
        public Camera pressEventCamera;
        public Camera enterEventCamera;
    }
}
