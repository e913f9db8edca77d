/*
 * Forwards the switch's value changes to ArModeChangedEvent while the view is shown, and stops
 * forwarding when it starts to disappear.
 */
using UnityEngine;

public class ARToggleSwitchView : View
{
    [SerializeField] private SwitchButton arModeSwitch;

    public SwitchButton ARModeSwitchButton
    {
        get
        {
            return arModeSwitch;
        }
    }

    public event System.Action<bool> ArModeChangedEvent;

    public override void ViewDidAppear()
    {
        base.ViewDidAppear();
		// Adding an event's delegate copies its current invocation list, so only handlers attached
		// to ArModeChangedEvent before ViewDidAppear receive the switch's changes.
		arModeSwitch.SwitchValueChangedEvent += this.ArModeChangedEvent;
	}

    public override void ViewWillDisappear()
    {
        base.ViewWillDisappear();
		// Removes the invocation list as it stands now, which matches the one added only if
		// ArModeChangedEvent's handlers have not changed since ViewDidAppear.
		arModeSwitch.SwitchValueChangedEvent -= this.ArModeChangedEvent;
	}
}
