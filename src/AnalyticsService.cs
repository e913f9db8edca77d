/*
 * Sends analytics page views and events through the gua client. The page view reads the current
 * product and edit flag from the injected PizzaChefApp and records that it was sent. The
 * add-to-cart event flattens the pizza's component codes into one label string. The AR toggle and
 * client-id calls pass straight through to the client.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Strobotnik.GUA.Analytics;
using Zenject;
using UnityEngine;

public class AnalyticsService
{
    [Inject] private PizzaChefApp app;

    public bool PageViewSent {
        get {
            return mPageViewSent;
        }
    }
    private bool mPageViewSent;

    /// <summary>
    /// For example Android, editing, product code "P1" and AR mode produce
    /// "/android/en/pizzachef/edit?productcode=P1&amp;pizzachefmode=AR".
    /// </summary>
    private const string PAGEVIEW_FORMAT = "/{0}/en/pizzachef{1}?productcode={2}&pizzachefmode={3}";

    public void SubmitPageView(bool usingAR)
    {
        // Without product details there is no product code, so nothing is sent and PageViewSent
        // stays false.
        if (app.PizzaModel.PizzaChefDetails.Product == null)
        {
            Debug.LogError("Unable to submit analytics as no product details are available");
            return;
        }
        SubmitPageView(Application.platform, app.PizzaModel.PizzaChefDetails.Product.ProductCode, app.PizzaModel.PizzaChefDetails.EditFromBasket, usingAR);
    }

    private void SubmitPageView(RuntimePlatform platform, string productCode, bool isEdit, bool usingAR)
    {
        var pageview = string.Format(PAGEVIEW_FORMAT, 
            platform ==  RuntimePlatform.Android ? "android" : "iphone",
            isEdit ? "/edit" : string.Empty,
            productCode,
            usingAR ? "AR" : "3D");

        Debug.Log("sending analytics pageview for: " + pageview);
        // Set before the hit is handed to the client, so it records that an attempt was made.
        mPageViewSent = true;
        gua.sendPageViewHit("www.pizzaorders.example", pageview);

    }

    public void SubmitAddToCartEvent(PizzaModel pizzaModel)
    {
        // Category is PizzaChef, Action is AddToCart,
        // Label is an array of the ingredients on the added pizza.

        List<string> ingredients = new List<string>();
        if (pizzaModel.CurrentCrust != null)
        {
            ingredients.Add(pizzaModel.CurrentCrust.ComponentCode);
        }
        if (pizzaModel.CurrentSauce != null)
        {
            ingredients.Add(pizzaModel.CurrentSauce.ComponentCode);
        }
        ingredients.AddRange(pizzaModel.CurrentToppings.Select(t => t.ComponentCode));

        SubmitAddToCartEvent(ingredients.ToArray());
    }

    private void SubmitAddToCartEvent(string[] ingredients)
    {
        // ["CBAB4HT", "E00PZ4T", "PC1", "PMP", "PRTS", "PTH"]
        // Converting to the equivalent of :
        // var ingredients = ["CBAB4HT", "E00PZ4T", "PC1", "PMP", "PRTS", "PTH"];
        string cat = "PizzaChef";
        string act = "AddToCart";
        // Codes are joined without quotes or spaces. For example {"C1","S2"} becomes "[C1,S2]",
        // and an empty array becomes "[]".
        string lbl = "[" + string.Join(",", ingredients) + "]";
        Debug.LogFormat("Sending submit to cart event: {0}, {1}, {2}", cat, act, lbl);
        gua.sendEventHit(cat, act, lbl);
    }

    public void SubmitARChangeEvent(bool AROn)
    {
        string cat = "PizzaChef";
        string act = AROn ? "SwitchToAR" : "SwitchTo3D";
        Debug.LogFormat("Sending AR change event: {0}, {1}", cat, act);
        // The AR toggle event carries a null label.
        gua.sendEventHit(cat, act, null);
    }

    public void ChangeClientId(string clientId)
    {
        Debug.LogFormat("ChangeClientId: {0}", clientId);
        gua.ChangeClientId(clientId);
    }
}
