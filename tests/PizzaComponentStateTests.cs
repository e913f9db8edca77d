/*
 * NUnit test that builds a state with two toppings, a crust and a sauce, copies it into an empty
 * state with CopyFrom, and checks that the topping count, each topping in order, the crust and the
 * sauce all match.
 */
using System.Collections.Generic;
using NUnit.Framework;
using UnityEngine;

public class PizzaComponentStateTests
{
    [Test]
    public void CopyFrom()
    {
        // Creating the mock state.
        PizzaComponentState pizzaStateMock = new PizzaComponentState();
        pizzaStateMock.toppings = new List<Topping>()
        {
            new Topping()
            {
                ComponentCode = "F"
            },
            new Topping()
            {
                ComponentCode = "B"
            }
        };
        pizzaStateMock.crust = new Topping()
        {
            ComponentCode = "HandTossed"
        };

        pizzaStateMock.sauce = new Topping()
        {
            ComponentCode = "DeluxeTomato"
        };
        
        // Creating the result state.
        PizzaComponentState pizzaStateResult = new PizzaComponentState();
        // The empty target has 0 toppings against 2, so this takes CopyFrom's list-replacement
        // branch.
        pizzaStateResult.CopyFrom(pizzaStateMock);

        // Verifying the resulting state.
        Assert.AreEqual(pizzaStateMock.toppings.Count, pizzaStateResult.toppings.Count);

        for(int i = 0; i< pizzaStateMock.toppings.Count; i++)
        {
            // AreEqual compares each copied topping with the source topping at the same index.
            Assert.AreEqual(pizzaStateMock.toppings[i], pizzaStateResult.toppings[i]);
        }

        Assert.AreEqual(pizzaStateMock.crust, pizzaStateResult.crust);
        Assert.AreEqual(pizzaStateMock.sauce, pizzaStateResult.sauce);
    }
}
