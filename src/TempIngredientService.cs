/*
 * Looks up a PizzaComponent in the serialized list by code, ignoring case, and returns the first
 * match or the default value when none matches.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TempIngredientService : MonoBehaviour, IPizzaComponentService
{
	public List<PizzaComponent> pizzaComponents = new List<PizzaComponent>();

	public PizzaComponent GetPizzaComponent(string ComponentCode)
	{
		return pizzaComponents.Where(pizzaComponent => pizzaComponent.ComponentCode.Equals(ComponentCode, System.StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
	}
}
