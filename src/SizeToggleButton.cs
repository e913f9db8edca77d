/*
 * Switches a button's look between three border states by playing three transition components
 * forward or backward, and exposes the button's click event so callers can subscribe without
 * reaching the Button itself.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public sealed class SizeToggleButton : MonoBehaviour
{
    public enum BorderState
    {
        Default,
        Selected,
        Hidden
    }

    [SerializeField] private Button button;
    [SerializeField] private TransitionComponent deselectedBorder;
    [SerializeField] private TransitionComponent selectedBorder;
    [SerializeField] private TransitionComponent tick;

    private void Awake()
    {
        // Replaces any inspector-assigned reference with the Button on this same GameObject, which
        // OnClick then reads.
        button = GetComponent<Button>();
    }

    public void SetBorderState(BorderState state)
    {
        switch (state)
        {
            case BorderState.Default:
                // Default differs from Hidden only in playing the deselected border forward and
                // passing true to the backward plays.
                selectedBorder.Play(TransitionMode.Backward, true);
                tick.Play(TransitionMode.Backward, true);
                deselectedBorder.Play();
                break;
            case BorderState.Selected:
                selectedBorder.Play();
                tick.Play();
                deselectedBorder.Play(TransitionMode.Backward);
                break;
            case BorderState.Hidden:
                // Hidden plays all three components backward, without the second argument.
                selectedBorder.Play(TransitionMode.Backward);
                tick.Play(TransitionMode.Backward);
                deselectedBorder.Play(TransitionMode.Backward);
                break;
        }
    }

    /// <summary>
    /// Returns the button's own event object, so listeners added through it attach directly to the
    /// Button.
    /// </summary>
    public Button.ButtonClickedEvent OnClick => button.onClick;
}
