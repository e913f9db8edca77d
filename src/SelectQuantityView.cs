/*
 * Steps the pizza model's quantity up or down within bounds read from the app, and hands
 * confirmation to AddToOrderView. Each appearance binds the child views to the model and adds
 * button listeners that ViewWillDisappear removes. It then calls ChangeQuantity(0) to clamp the
 * stored value and set the text and buttons.
 */
using DataBinding;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// Chooses how many of the pizza to order, between the product's minimum and maximum. The model's
/// Quantity notifies the data-bound views below this one.
/// </summary>
public sealed class SelectQuantityView : View
{
    [Inject] private PizzaChefApp app;
    [Inject] private AddToOrderView addToOrderView;

    [SerializeField] private Button decreaseButton;
    [SerializeField] private Button increaseButton;
    [SerializeField] private Button confirmButton;
    [SerializeField] private TMP_Text quantityText;

    private int MinQuantity => app.PizzaModel.PizzaChefDetails.MediaItems.MinimumProductQuantity;
    private int MaxQuantity => app.PizzaModel.MaxQuantity;

    public override void ViewWillAppear()
    {
        base.ViewWillAppear();

        foreach (var databoundView in GetComponentsInChildren<IBindView>())
        {
            databoundView.Init(app.PizzaModel);
        }

        decreaseButton.onClick.AddListener(() => ChangeQuantity(-1));
        increaseButton.onClick.AddListener(() => ChangeQuantity(1));
        confirmButton.onClick.AddListener(addToOrderView.ConfirmOrder);

        ChangeQuantity(0);
    }

    public override void ViewWillDisappear()
    {
        base.ViewWillDisappear();

        decreaseButton.onClick.RemoveAllListeners();
        increaseButton.onClick.RemoveAllListeners();
        confirmButton.onClick.RemoveAllListeners();
    }

    private void ChangeQuantity(int change)
    {
        var model = app.PizzaModel;
        // With minimum 1 and maximum 10, a quantity of 10 plus 1 clamps back to 10, and a stored 0
        // with change 0 rises to 1.
        model.Quantity = Mathf.Clamp(model.Quantity + change, MinQuantity, MaxQuantity);

        quantityText.SetText(model.Quantity.ToString());
        // Each button is disabled at its bound, so at the minimum only increase can be pressed.
        decreaseButton.interactable = model.Quantity > MinQuantity;
        increaseButton.interactable = model.Quantity < MaxQuantity;
    }
}
