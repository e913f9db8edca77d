/*
 * Test harness that loads a pizza description from a Resources JSON file, builds a PizzaModel and
 * initialises the assigned PizzaView with it. It then runs the inspector-listed actions in order.
 * Each waits its own delay and then applies its components: Base sets the crust, Sauce sets the
 * sauce, and any other type is added or removed as a topping depending on the action's add flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Belremex.Common.Rest.Api;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// One timed step of the test; add affects only components that are neither Base nor Sauce.
/// </summary>
[Serializable]
public class PizzaAction
{
    public List<PizzaComponent> pizzaComponents;
    [Tooltip("Untick to remove these ingredients (toppings only)")]
    public bool add = true;
    /// <summary>
    /// Seconds waited before this step's components are applied. Delays run one after another, so
    /// two steps of 4 happen at 4 and 8 seconds.
    /// </summary>
    public float delayBeforeAction = 4f;
}

public class TestPizzaModelIntegration : MonoBehaviour
{
    PizzaModel PizzaModel;

    public PizzaView pizzaView;

    public List<PizzaAction> pizzaActions;


    // Use this for initialization
    void Start()
    {
        // Resources.Load returns null when the asset is missing, so reading .text would then throw
        // before any test runs.
        string jsonString = Resources.Load<TextAsset>("chicken_and_cambenbert").text;
        PizzaModel = new PizzaModel(JsonConvert.DeserializeObject<PizzaChefDetails>(jsonString));

        StartCoroutine(RunTests());
    }


    /// <summary>
    /// Runs the tests.
    /// </summary>
    /// <returns>The tests.</returns>
    IEnumerator RunTests()
    {
        // Init pizza view with Pizza Model
        pizzaView.Init(PizzaModel);



        foreach (PizzaAction pizzaAction in pizzaActions)
        {
            yield return new WaitForSeconds(pizzaAction.delayBeforeAction);

            foreach (PizzaComponent pizzaComponent in pizzaAction.pizzaComponents)
            {
                switch (pizzaComponent.SpawnType)
                {
                    case ComponentType.Base:
                        PizzaModel.SetCrust(pizzaComponent.ComponentCode);
                        break;
                    case ComponentType.Sauce:
                        PizzaModel.SetSauce(pizzaComponent.ComponentCode);
                        break;
                    default:
                        if (pizzaAction.add)
                        {
                            PizzaModel.AddTopping(pizzaComponent.ComponentCode);
                        }
                        else if (!pizzaAction.add)
                        {
                            PizzaModel.RemoveTopping(pizzaComponent.ComponentCode);
                        }
                        break;
                }
            }
        }
    }

}
