/*
 * Lets the user pick large or extra-large, writing each pick straight to AddToOrderView, and then
 * moves on to the quantity step. Init brings the view in and marks the starting size. Button
 * listeners are added in ViewWillAppear and all removed in ViewWillDisappear, so each showing
 * holds one set.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// Offers the extra-large upgrade: the two size buttons set AddToOrderView.SizeSelection, and
/// continuing shows the quantity view.
/// </summary>
public sealed class ExtraLargeOfferView : View
{
    [Inject] private AddToOrderView addToOrderView;

    [SerializeField] private SizeToggleButton largeButton;
    [SerializeField] private SizeToggleButton extraLargeButton;
    [SerializeField] private Button continueButton;

    public void Init(SizeSelection selection)
    {
        TransitionIn();
        Select(selection);
    }

    public override void ViewWillAppear()
    {
        base.ViewWillAppear();

        largeButton.OnClick.AddListener(() => Select(SizeSelection.Large));
        extraLargeButton.OnClick.AddListener(() => Select(SizeSelection.ExtraLarge));
        continueButton.onClick.AddListener(OnContinueClicked);
    }

    public override void ViewWillDisappear()
    {
        base.ViewWillDisappear();

        largeButton.OnClick.RemoveAllListeners();
        extraLargeButton.OnClick.RemoveAllListeners();
        continueButton.onClick.RemoveAllListeners();
    }

    private void Select(SizeSelection selection)
    {
        addToOrderView.SizeSelection = selection;
        // At most one border is Selected; a selection that is neither Large nor ExtraLarge leaves
        // both at Default.
        largeButton.SetBorderState(selection == SizeSelection.Large ? SizeToggleButton.BorderState.Selected : SizeToggleButton.BorderState.Default);
        extraLargeButton.SetBorderState(selection == SizeSelection.ExtraLarge ? SizeToggleButton.BorderState.Selected : SizeToggleButton.BorderState.Default);
    }

    private void OnContinueClicked()
    {
        // The out transition is not waited for, so the quantity view is shown while this one
        // leaves.
        TransitionOut();
        addToOrderView.ShowQuantityView(false);
    }
}
