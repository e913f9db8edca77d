/*
 * Brings the carousel and AR switch in with the HUD and takes them out with it. The add-to-order
 * button calls the app only while the HUD is shown.
 */
using Belremex.PizzaChef;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// The builder's controls: the carousel, the AR switch and the add-to-order button.
/// </summary>
public sealed class HudView : View
{
    [Inject] private PizzaChefApp app;
    [Inject] private Carousel carousel;
    [Inject] private ARToggleSwitchView arToggleSwitchView;

    [SerializeField] private Button addToOrderButton;

    public override void ViewWillAppear()
    {
        base.ViewWillAppear();

        carousel.TransitionIn();
        arToggleSwitchView.TransitionIn();
        addToOrderButton.onClick.AddListener(app.AddToOrderClicked);
    }

    public override void ViewWillDisappear()
    {
        base.ViewWillDisappear();

        // Removing every listener keeps a later appearance from adding a second AddToOrderClicked
        // call.
        addToOrderButton.onClick.RemoveAllListeners();
        carousel.TransitionOut();
        arToggleSwitchView.TransitionOut();
    }
}
