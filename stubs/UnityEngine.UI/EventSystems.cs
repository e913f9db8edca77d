// Stand-in for Unity's UnityEngine.EventSystems: EventSystem.current, pointer event data, the handler interfaces.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    /// <summary>
    /// There is no Update here. Unity's EventSystem ticks its current input module every frame,
    /// while this one processes no input itself.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();

        // Pointer ids that are over a UI object this frame; the input feed fills it.
        internal static readonly HashSet<int> PointersOverUi = new HashSet<int>();

        static EventSystem()
        {
            UnityStub.Engine.OnReset += () => { systems.Clear(); PointersOverUi.Clear(); };
        }

        public static EventSystem current
        {
            get => systems.Count > 0 ? systems[0] : null;
            set
            {
                systems.Remove(value);
                if (value != null) systems.Insert(0, value);
            }
        }

        public int pixelDragThreshold = 10;

        protected virtual void OnEnable()
        {
            if (!systems.Contains(this)) systems.Add(this);
        }

        protected virtual void OnDisable()
        {
            systems.Remove(this);
        }

        // Scene touches carry no UI layout, so a pointer is over UI only while a gesture aimed at a UI object runs.
        public bool IsPointerOverGameObject(int pointerId) => PointersOverUi.Contains(pointerId);
    }

    public class BaseEventData
    {
        /// <summary>
        /// The event system passed in is not kept, whereas Unity's BaseEventData stores it for its
        /// currentInputModule and selectedObject.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public int pointerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public InputButton button { get; set; }
        public int clickCount { get; set; }
        public float clickTime { get; set; }
        public bool eligibleForClick { get; set; }
        public bool dragging { get; set; }
        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }

    // Unity's ExecuteEvents: handlers are enabled components of an active object; Hierarchy variants bubble to parents.
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        static bool Handles<T>(Component c) where T : IEventSystemHandler
            => c is T && (!(c is Behaviour b) || b.isActiveAndEnabled);

        public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler
        {
            if (go == null || !go.activeInHierarchy) return false;
            foreach (var c in go.GetComponents<Component>())
                if (Handles<T>(c)) return true;
            return false;
        }

        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent)
                if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
            return null;
        }

        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null || !target.activeInHierarchy) return false;
            bool handled = false;
            foreach (var c in target.GetComponents<Component>())
            {
                if (!Handles<T>(c)) continue;
                handled = true;
                try { functor((T)(object)c, eventData); }
                catch (System.Exception e) { UnityStub.Engine.Report(e); }
            }
            return handled;
        }

        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            var handler = GetEventHandler<T>(root);
            if (handler != null) Execute(handler, eventData, callbackFunction);
            return handler;
        }
    }
}
