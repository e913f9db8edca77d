using Belremex.PizzaChef;
using TMPro;
using UnityEngine;
using Zenject;

/// <summary>
/// Names the carousel section whose item is nearest this header's x, while the carousel scrolls.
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
        NameSection();
        TransitionIn();
    }

    private void Update()
    {
        NameSection();
    }

    private void NameSection()
    {
        sectionText.SetText(sectionNames[carousel.GetSectionIndexForCentreItem(transform.position.x)]);
    }

    public void Hide(bool instant = false)
    {
        TransitionOut(instant);
    }
}
