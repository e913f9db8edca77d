using Belremex.PizzaChef;
using TMPro;
using UnityEngine;

/// <summary>
/// Shows a carousel item's quantity on the pizza.
/// </summary>
public sealed class QuantityDisplay : MonoBehaviour
{
    [SerializeField] private TMP_Text quantityText;

    private CarouselItem item;

    public void Init(CarouselItem item)
    {
        this.item = item;
    }

    public void Refresh()
    {
        quantityText.SetText(item.Model.Quantity.ToString());
    }
}
