/*
 * A button inside a CarouselItem. Its interactable flag follows this component's enabled state,
 * refreshed on awake, enable and disable. A click, wired only while the view is shown, invokes the
 * inspector-set onClick and then refreshes every button in the parent item. SetScale drives the
 * grow transition.
 */
using Belremex.PizzaChef;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

// View to use when selecting item to add to the basket
public sealed class AddRemoveIcon : View
{
    [SerializeField] private TransitionComponent growTransition;
    [SerializeField] private UnityEvent onClick;

    [SerializeField] private Button button;

    private CarouselItem item;

    protected sealed override void Awake()
    {
        base.Awake();

        // Looked up once from the parents; ButtonClickHandler relies on this being found.
        item = GetComponentInParent<CarouselItem>();

        DisableInteractionForTransition = false;

        Refresh();
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        Refresh();
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        Refresh();
    }

    public void Refresh()
    {
        // When called from OnDisable, enabled is already false, so disabling the component makes
        // the button non-interactive.
        button.interactable = enabled;
    }

    public void SetScale(float value)
    {
        // Scale is set by moving the grow transition to the given time, not by setting the
        // transform directly.
        growTransition.SetTime(value);
    }

	public override void ViewDidAppear()
	{
		base.ViewDidAppear();

        // Clearing first means repeated appearances still leave exactly one click listener.
        button.onClick.RemoveAllListeners();
		button.onClick.AddListener(ButtonClickHandler);
	}

	public override void ViewWillDisappear()
	{
		base.ViewWillDisappear();

		button.onClick.RemoveAllListeners();
	}

	private void ButtonClickHandler()
    {
        onClick.Invoke();

        // Update all along the row
        item.RefreshButtons();
    }
}
