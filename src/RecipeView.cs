/*
 * On every appearance, refills the crust, sauce and toppings text from the app's pizza model. The
 * close button, which takes the view out, is wired only while the view is shown.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// Lists the pizza's current crust, sauce and toppings each time it appears.
/// </summary>
public sealed class RecipeView : View
{
    [Inject] private PizzaChefApp app;

    [SerializeField] private TMP_Text crustText;
    [SerializeField] private TMP_Text sauceText;
    [SerializeField] private TMP_Text toppingsText;
    [SerializeField] private Button closeButton;

    public override void ViewWillAppear()
    {
        base.ViewWillAppear();

        var model = app.PizzaModel;
        crustText.SetText(model.CurrentCrust?.Name);
        sauceText.SetText(model.CurrentSauce?.Name);
        // One topping per line, quantity then name: two of an item named Olives gives "2x Olives".
        toppingsText.SetText(string.Join("\n", model.CurrentToppings.Select(x => x.Quantity + "x " + x.Name)));

        closeButton.onClick.AddListener(OnCloseClicked);
    }

    public override void ViewWillDisappear()
    {
        base.ViewWillDisappear();
        closeButton.onClick.RemoveAllListeners();
    }

    private void OnCloseClicked()
    {
        TransitionOut();
    }
}
