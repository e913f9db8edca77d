/*
 * Checks the JSON shape of GetProductConfiguration and ProductCart through Json.NET: which
 * components appear, with what quantities and in what order, plus the common-topping helpers and
 * the cart reset.
 */
using System.Linq;
using Belremex.Common.Rest.Api;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NUnit.Framework;

public class ProductConfigurationTests
{
    [Test]
    public void ProductConfiguration_Json_HoldsChosenCrustSauceAndToppingsWithQuantities()
    {
        var model = new PizzaModel(TestSupport.Order());
        model.SetSauce("TOMATO");
        model.AddTopping("MUSHROOM");
        model.RemoveTopping("ONION");
        model.Quantity = 2;

        var json = JObject.Parse(JsonConvert.SerializeObject(model.GetProductConfiguration()));

        Assert.AreEqual(2, (int)json["Quantity"]);
        Assert.AreEqual("VEGGIE", (string)json["ProductCode"]);
        Assert.AreEqual("Pizza.Large", (string)json["ProductSizeCode"]);
        // Only the selected crust is listed, with quantity 1.
        Assert.AreEqual("[{\"ComponentCode\":\"THIN\",\"Quantity\":1}]", json["Crusts"].ToString(Formatting.None));
        var portion = json["Portions"].Single();
        Assert.AreEqual("VEGGIE", (string)portion["ProductCode"]);
        Assert.AreEqual("[{\"ComponentCode\":\"TOMATO\",\"Quantity\":1}]", portion["Sauces"].ToString(Formatting.None));
        // ONION at 0 is left out, MUSHROOM shows 2, and the remaining toppings keep the order
        // CHVEGAN then MUSHROOM.
        Assert.AreEqual("[{\"ComponentCode\":\"CHVEGAN\",\"Quantity\":1},{\"ComponentCode\":\"MUSHROOM\",\"Quantity\":2}]", portion["Toppings"].ToString(Formatting.None));
    }

    [Test]
    public void CommonToppings_OnlyForASinglePortion()
    {
        var configuration = new PizzaModel(TestSupport.Order()).GetProductConfiguration();
        CollectionAssert.AreEqual(new[] { "CHVEGAN", "MUSHROOM", "ONION" }, configuration.CommonToppings().Select(t => t.ComponentCode));
        Assert.IsFalse(configuration.HasMultiplePortions());

        // An empty second portion is enough to make the configuration multi-portion, after which
        // no toppings or sauces count as common.
        configuration.Portions.Add(new PortionConfiguration());

        Assert.IsTrue(configuration.HasMultiplePortions());
        CollectionAssert.IsEmpty(configuration.CommonToppings());
        CollectionAssert.IsEmpty(configuration.CommonSauces());
    }

    [Test]
    public void ProductCart_Json_HoldsItemsAndOrderItemId_AndInitEmptiesIt()
    {
        var cart = new ProductCart();
        cart.Init("item-7");
        var model = new PizzaModel(TestSupport.Order());
        cart.Add(model);
        model.SetCrust("CLASSIC");
        // The same model is added twice with a crust change in between; the first item keeps THIN,
        // so Add records the configuration at the time of the call.
        cart.Add(model);

        var json = JObject.Parse(cart.ToJson());

        Assert.AreEqual("item-7", (string)json["orderItemId"]);
        CollectionAssert.AreEqual(new[] { "THIN", "CLASSIC" }, json["items"].Select(i => (string)i["Crusts"][0]["ComponentCode"]));

        // Init with null empties the items and writes orderItemId as a JSON null, with items
        // serialized first.
        cart.Init(null);
        Assert.IsFalse(cart.HasItems);
        Assert.AreEqual("{\"items\":[],\"orderItemId\":null}", cart.ToJson());
    }
}
