/*
 * Modal order step. On appearing, it hides the popup message, tints the foreground and shows the
 * checkout view at once. It then opens either the extra-large offer or quantity selection, based
 * on the pizza's sizes and crust code. The close button and taps outside it run through the
 * foreground's single-use click handlers. ConfirmOrder swaps quantity selection for checkout's
 * add-to-basket step and shows the controls once that finishes. Disappearing restores the popup,
 * fades the foreground and removes the handlers, and afterwards the three child views are hidden
 * at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belremex.PizzaChef;
using Promises;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

// View for adding a pizza to your basket
// Used for editing a pizza and for upgrading to extra large
// Can add multiple pizzas to your basket eg buy two pizzas
public sealed class AddToOrderView : View
{
    [Inject] 
    private PizzaChefApp                app;
    [Inject] 
    private SelectQuantityView          selectQuantityView;
    [Inject] 
    private CheckoutView                checkoutView;
    [Inject] 
    private ExtraLargeOfferView         extraLargeOfferView;
    [Inject] 
    private Foreground                  foreground;
    [Inject] 
    private PopupMessage                popupMessage;
    
    /// <summary>
    /// Crust codes are compared ignoring case; only pizzas whose current crust matches one of these
    /// are offered the extra-large upgrade.
    /// </summary>
    [SerializeField] 
    private List<String>                upgradableCrusts = new List<string>
    {
        "classic",
    };
    [SerializeField] 
    private Button                      closeButton;
    [SerializeField] 
    private TransitionComponent         closeButtonTransition;
    [SerializeField] 
    private Color                       backgroundColor;
    [SerializeField]
    private TransitionComponent         tapOutUnavaliableTransition;

    /// <summary>
    /// Set by the caller before the view appears; ShowUpgradeOrQuantityView branches on it.
    /// </summary>
    public SizeSelection                SizeSelection { get; set; }

    /// <summary>
    /// Returned by popupMessage.Hide when the view appears and invoked when it disappears, to
    /// restore what was hidden.
    /// </summary>
    private System.Action                      popupUnhideAction;

	protected override void Initalise()
    {
        base.Initalise();
        DisableInteractionForTransition = false;
    }

    public override void ViewWillAppear()
    {
        popupUnhideAction = popupMessage.Hide();
        foreground.SetColor(backgroundColor, duration: 0.25f);
        foreground.DrawAfter(transform);

        checkoutView.TransitionIn(instant: true);
        ShowUpgradeOrQuantityView();

        base.ViewWillAppear();
    }

    private void ShowUpgradeOrQuantityView()
    {
        // Unknown shows quantity selection when the pizza lacks multiple sizes or an extra-large
        // size, or is already extra large. Otherwise Unknown, Large and ExtraLarge offer the
        // upgrade only for an upgradable crust. Example: Unknown, both sizes present, not extra
        // large, crust "Classic" matches "classic", so the offer shows. Any other value shows
        // neither view.
        switch (SizeSelection)
        {
            case SizeSelection.Unknown:
			if (!app.PizzaModel.HasMultipleSizes || !app.PizzaModel.HasExtraLargeSize)
			{
				ShowQuantityView(instant: true);
				return;
			}

			if (app.PizzaModel.IsExtraLarge)
			{
				ShowQuantityView(instant: true);
				return;
			}

			var currentCrustCode = app.PizzaModel.CurrentCrust.ComponentCode;
			if (upgradableCrusts.Any(x => x.Equals(currentCrustCode, StringComparison.InvariantCultureIgnoreCase)))
			{
				// The offer path sets up no close button here; only the quantity path does.
				ShowExtraLargeOfferView();
			}
			else
			{
				ShowQuantityView(instant: true);
			}
			break;
	    case SizeSelection.Large:
		case SizeSelection.ExtraLarge:
			var crusttCode = app.PizzaModel.CurrentCrust.ComponentCode;
			if (upgradableCrusts.Any(x => x.Equals(crusttCode, StringComparison.InvariantCultureIgnoreCase)))
			{
				ShowExtraLargeOfferView();
			}
			else
			{
				ShowQuantityView(instant: true);
			}
			break;
		}
	}

	public override void ViewDidAppear()
    {
        base.ViewDidAppear();
    }

    public override void ViewWillDisappear()
    {
        base.ViewWillDisappear();

        popupUnhideAction.SafeInvoke();
        foreground.SetColor(ColorHelpers.SetAlpha(backgroundColor, 0f), 0.25f);

        HideCloseButton();
        // After HideCloseButton, which sets the tap-out handler, so no tap-out outlives the view.
        foreground.RemoveClickHandler();
    }

	public override void ViewDidDisappear()
    {
        base.ViewDidDisappear();

        // Child views are hidden only after this view has fully gone, so they do not vanish during
        // its transition out.
        checkoutView.TransitionOut(instant: true);
        selectQuantityView.TransitionOut(instant: true);
        extraLargeOfferView.TransitionOut(instant: true);
    }

    private void OnCloseClicked()
    {
        Dismiss();
    }

    /// <summary>
    /// Returns the promise of this view's own non-instant transition out, so callers can wait for
    /// it.
    /// </summary>
    public IPromise Dismiss()
    {
        return TransitionOut(false);
    }

    public void ShowQuantityView(bool instant)
    {
        // The close button and its tap-out handler are armed before quantity selection appears.
        ShowCloseButton(OnCloseClicked);

        selectQuantityView.TransitionIn(instant);
    }

    public void ShowExtraLargeOfferView()
    {
        extraLargeOfferView.Init(this.SizeSelection);
    }

    public void ShowCloseButton(System.Action onClose)
    {
        closeButton.onClick.RemoveAllListeners();
        closeButton.onClick.AddListener(onClose.Invoke);
        // While the close button is shown, a tap outside closes the view as the button does.
        foreground.AddSingleUseClickHandler(onClose);
        closeButtonTransition.Play(TransitionMode.Appear);
    }

    public void HideCloseButton()
    {
        closeButton.onClick.RemoveAllListeners();
        // After the close button is hidden, a tap outside no longer closes the view and only plays
        // the unavailable message.
        foreground.AddSingleUseClickHandler(OnTapOut);
        closeButtonTransition.Play(TransitionMode.Out);
    }

    public void ConfirmOrder()
    {
        HideCloseButton();
        foreground.AddSingleUseClickHandler(OnTapOut);

        selectQuantityView.TransitionOut(false);
        checkoutView.TransitionIn(true);
        // Checkout controls appear only once the add-to-basket step's promise completes.
        checkoutView.ShowAddToBasket().Done(() => checkoutView.ShowControls());
    }

    private void OnTapOut()
    {
        // Show message if tap out.
        tapOutUnavaliableTransition.Play().Done(() => foreground.AddSingleUseClickHandler(OnTapOut));
    }
}
