/*
 * Fills the child dropdown with product details parsed from JSON text resources and, on submit,
 * raises OnSubmit with the selected details, hides its root object and loads the PizzaChef scene.
 */
using Belremex.Common.Rest.Api;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class BelremexProductsSelector : MonoBehaviour
{
    TMP_Dropdown dropdown;
    /// <summary>
    /// Keyed by the same option objects added to the dropdown, so lookups must use those instances.
    /// </summary>
    public Dictionary<TMP_Dropdown.OptionData, PizzaChefDetails> products = new Dictionary<TMP_Dropdown.OptionData, PizzaChefDetails>();

    void Awake()
    {
        dropdown = GetComponentInChildren<TMP_Dropdown>();
        foreach (var orderName in new[] { "debug.current.order", "chicken_and_cambenbert" })
        {
            var details = JsonConvert.DeserializeObject<PizzaChefDetails>(Resources.Load<TextAsset>(orderName).text);
            var option = new TMP_Dropdown.OptionData(details.Product.Name);
            products.Add(option, details);
            dropdown.options.Add(option);
        }
    }

    public void OnSubmitClicked()
    {
        // dropdown.value is the selected index, and the option object at that index keys the
        // details map.
        this.OnSubmit.SafeInvoke(this.products[dropdown.options[dropdown.value]]);
        transform.root.gameObject.SetActive(false);
        SceneManager.LoadScene(Scenes.PizzaChef);
    }

    public event Action<PizzaChefDetails> OnSubmit;
}
