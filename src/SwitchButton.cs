using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// An on/off switch. A tap flips it and raises SwitchValueChangedEvent with the new state; setting
/// SwitchState from code raises nothing.
/// </summary>
public class SwitchButton : MonoBehaviour, IPointerClickHandler
{
    public event Action<bool> SwitchValueChangedEvent;

    public bool SwitchState { get; set; }

    public void OnPointerClick(PointerEventData eventData)
    {
        SwitchState = !SwitchState;
        SwitchValueChangedEvent.SafeInvoke(SwitchState);
    }
}
