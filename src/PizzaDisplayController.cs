/*
 * A parameterless delegate and five display states: None, placed, moving, resizing and rotating.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.XR.ARFoundation;
using TMPro;
using DataBinding;

public delegate void PizzaDisplayControllerDelegate();

public enum PizzaDisplayState
{
    None,
    PizzaPlaced,
    PizzaMoving,
    PizzaResizing,
    PizzaRotating,
}
