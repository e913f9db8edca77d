using Belremex.PizzaChef;
using TMPro;
using UnityEngine;
using Zenject;

/// <summary>
/// Names the carousel section whose item is nearest this header's x.
/// </summary>
public sealed class IngredientSectionHeader : View
{
    [Inject] private Carousel carousel;

    [SerializeField] private TMP_Text sectionText;
    /// <summary>
    /// In the carousel's section order: crusts, sauces, toppings, after-bake sauces.
    /// </summary>
    [SerializeField] private string[] sectionNames = { "Crusts", "Sauces", "Toppings", "After-bake sauces" };

    public void Show()
    {
        sectionText.SetText(sectionNames[carousel.GetMagicIndexForCentreItem(transform.position.x)]);
        TransitionIn();
    }

    public void Hide(bool instant = false)
    {
        TransitionOut(instant);
    }
}
