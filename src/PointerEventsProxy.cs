/*
 * Passes EventSystem pointer callbacks received by this object on to UnityEvents set up in the
 * inspector. Each PointerEventMap pairs a PointerEventType with a PointerEvent. Awake turns the
 * serialized list into a dictionary keyed by the enum's int value. Each handler method passes its
 * own type and the event data to ProcessEvent, which invokes the matching entry's listeners. Awake
 * has to run before any callback arrives, because ProcessEvent reads the dictionary it builds.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using UnityEngine.Events;
 
/// <summary>
/// A concrete non-generic subclass, so that Unity can serialize the event and show its listener
/// list in the inspector.
/// </summary>
[System.Serializable]
public class PointerEvent : UnityEvent<PointerEventData>
{
}
 
/// <summary>
/// One inspector row that binds a pointer event type to the listeners run for it.
/// </summary>
[System.Serializable]
public class PointerEventMap
{
    [SerializeField]
    private PointerEventType eventType;

    [SerializeField]
    private PointerEvent events;

    public PointerEventType EventType
    {
        get { return eventType; }
    }

    /// <summary>
    /// Calls every listener on this row's event, passing the original PointerEventData unchanged.
    /// </summary>
    public void Invoke(PointerEventData data)
    {
        events.Invoke(data);
    }
}
 
/// <summary>
/// Implementing these interfaces makes the EventSystem choose this object as the handler for the
/// events, even when no map entry exists for them, so those events do not go on to handlers on
/// parent objects.
/// </summary>
public class PointerEventProxy : MonoBehaviour,
                                 IBeginDragHandler,
                                 IDragHandler,
                                 IDropHandler,
                                 IEndDragHandler,
                                 IInitializePotentialDragHandler,
                                 IPointerClickHandler,
                                 IPointerDownHandler,
                                 IPointerEnterHandler,
                                 IPointerExitHandler,
                                 IPointerUpHandler,
                                 IScrollHandler
{
    /// <summary>
    /// Serialized configuration. Each event type may appear at most once, because Awake adds the
    /// entries by type.
    /// </summary>
    [SerializeField]
    private List<PointerEventMap> events;
 
    /// <summary>
    /// Lookup built from the events list. A duplicate type makes Dictionary.Add throw in Awake, and
    /// any entries after it are then not added.
    /// </summary>
    private Dictionary<int, PointerEventMap> eventMap;
 
    private void Awake()
    {
        this.eventMap = new Dictionary<int, PointerEventMap>();
        foreach (var e in this.events)
        {
            this.eventMap.Add((int) e.EventType, e);
        }
    }
 
    /// <summary>
    /// Event types with no configured entry are dropped without error, because TryGetValue returns
    /// false.
    /// </summary>
    private void ProcessEvent(PointerEventType type, PointerEventData data)
    {
        PointerEventMap map = null;
        if (eventMap.TryGetValue((int) type, out map))
        {
            map.Invoke(data);
        }
    }
 
    #region IBeginDragHandler Implementation
    /// <summary>
    /// Each handler below only tags the incoming data with its event type and hands it to
    /// ProcessEvent.
    /// </summary>
    public void OnBeginDrag(PointerEventData eventData)
    {
        ProcessEvent(PointerEventType.BeginDrag, eventData);
    }
    #endregion

    #region IDragHandler Implementation
    public void OnDrag(PointerEventData eventData)
    {
        ProcessEvent(PointerEventType.Drag, eventData);
    }
    #endregion

    #region IDropHandler Implementation
    public void OnDrop(PointerEventData eventData)
    {
        ProcessEvent(PointerEventType.Drop, eventData);
    }
    #endregion

    #region IEndDragHandler Implementation
    public void OnEndDrag(PointerEventData eventData)
    {
        ProcessEvent(PointerEventType.EndDrag, eventData);
    }
    #endregion

    #region IInitializePotentialDragHandler Implementation
    public void OnInitializePotentialDrag(PointerEventData eventData)
    {
        ProcessEvent(PointerEventType.InitializePotentialDrag, eventData);
    }
    #endregion

    #region IPointerClickHandler Implementation
    public void OnPointerClick(PointerEventData eventData)
    {
        ProcessEvent(PointerEventType.PointerClick, eventData);
    }
    #endregion

    #region IPointerDownHandler Implementation
    public void OnPointerDown(PointerEventData eventData)
    {
        ProcessEvent(PointerEventType.PointerDown, eventData);
    }
    #endregion

    #region IPointerEnterHandler Implementation
    public void OnPointerEnter(PointerEventData eventData)
    {
        ProcessEvent(PointerEventType.PointerEnter, eventData);
    }
    #endregion

    #region IPointerExitHandler Implementation
    public void OnPointerExit(PointerEventData eventData)
    {
        ProcessEvent(PointerEventType.PointerExit, eventData);
    }
    #endregion

    #region IPointerUpHandler Implementation
    public void OnPointerUp(PointerEventData eventData)
    {
        ProcessEvent(PointerEventType.PointerUp, eventData);
    }
    #endregion

    #region IScrollHandler Implementation
    public void OnScroll(PointerEventData eventData)
    {
        ProcessEvent(PointerEventType.Scroll, eventData);
    }
    #endregion
}
