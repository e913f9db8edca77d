/*
 * Confirmation view shown after an item is added to the basket. Just before it appears, every
 * data-bound child is initialised with the current pizza model. The two buttons get their click
 * listeners 1.3 seconds after it has appeared, and they lose them when it starts to disappear.
 */
using System.Collections;
using DataBinding;
using Belremex;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;

public sealed class AddedToBasketView : View
{
    [Inject] private Screens                screens;
    [Inject] private PizzaChefApp           app;
    [Inject] private DialogView             dialogView;

    [SerializeField] private Button         goToCheckoutButton;
    [SerializeField] private Button         createAnotherButton;
    [SerializeField] private TextMeshProUGUI      lowTextLabel;

    protected override void Initalise()
    {
        base.Initalise();

        DisableInteractionForTransition = false;
    }

    public override void ViewWillAppear()
    {
        base.ViewWillAppear();

        // Init all data-bound views
        var databoundViews = GetComponentsInChildren<IBindView>();

        foreach (var databoundView in databoundViews)
        {
            databoundView.Init(app.PizzaModel);
        }
    }

    public override void ViewDidAppear()
    {
		base.ViewDidAppear();

        StartCoroutine(DelayedButtonTransitionOn());
    }

    IEnumerator DelayedButtonTransitionOn()
    {
        // The two waits total 1.3 seconds, and the buttons ignore clicks until they end.
        yield return new WaitForSeconds(1f);

        yield return new WaitForSeconds(0.3f);

        goToCheckoutButton.onClick.AddListener(GoToCheckoutClicked);
        createAnotherButton.onClick.AddListener(CreateAnotherClicked);
    }

    public override void ViewWillDisappear()
    {
        base.ViewWillDisappear();
        // RemoveAllListeners clears only runtime listeners, so the next appearance again adds
        // exactly one of each.
        goToCheckoutButton.onClick.RemoveAllListeners();
        createAnotherButton.onClick.RemoveAllListeners();
    }

    private void GoToCheckoutClicked()
    {
        Debug.LogError("not connected");
    }

    private void CreateAnotherClicked()
    {
        Debug.LogError("not connected");
    }

    private void Dismiss()
    {
        TransitionOut(false);
    }
}
