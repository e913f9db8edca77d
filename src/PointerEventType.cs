/// <summary>
/// Eleven pointer event kinds, named after Unity EventSystems handler events.
/// </summary>
public enum PointerEventType
{
  BeginDrag,
  Drag,
  Drop,
  EndDrag,
  InitializePotentialDrag,
  PointerClick,
  PointerDown,
  PointerEnter,
  PointerExit,
  PointerUp,
  Scroll,
}
