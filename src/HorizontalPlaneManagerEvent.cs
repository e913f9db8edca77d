/*
 * Two delegates: one with no arguments, one carrying an AR Foundation ARPlane.
 */
using UnityEngine.XR.ARFoundation;

public delegate void HorizontalPlaneManagerEvent();
public delegate void HorizontalPlaneManagerPlaneEvent(ARPlane plane);
