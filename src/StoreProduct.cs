// The app's own store product records (global namespace, beside OpenIABManager and UserInventory
// that keep them): a product the shop offers, filled from the store's inventory JSON, and its
// introductory price. The modified billing plug-in takes them in its calls (finishTransaction), so
// this file is built into stubs/Stubs.csproj with the billing stand-in, not into Game.csproj.
using System;
using Newtonsoft.Json;

[Serializable]
public class StoreProductDiscount
{
    public string formattedPrice;
    public string currency_iso;
    public float price;
    /// <summary>"FreeTrial", or how an intro price is paid.</summary>
    public string paymentMode;
    /// <summary>"week", "month" or "year".</summary>
    public string subscriptionPeriod;
    public int numberOfperiods;
    public int numberOfUnits;
}

[Serializable]
public class StoreProduct
{
    public string id;
    /// <summary>The game's kind: "consumable", "durable" or a subscription.</summary>
    public string type;
    public string title;
    public string description;
    /// <summary>True once the store's inventory has listed it (Verify).</summary>
    public bool verified;
    public string tier;
    public float price;
    public string formattedPrice;
    public string currency_iso;
    /// <summary>The store's kind: "inapp" or "subs".</summary>
    public string itemtype;
    /// <summary>The store's JSON this product was read from.</summary>
    public string json;
    public StoreProductDiscount introductoryPrice;

    public StoreProduct()
    {
    }

    /// <summary>Reads a product of the store's inventory.</summary>
    public StoreProduct(string json)
    {
        JsonConvert.PopulateObject(json, this);
        this.json = json;
    }

    /// <summary>Takes the store's data (prices, store kind, intro offer) for the same id and marks it verified.</summary>
    public void Verify(StoreProduct fromStore)
    {
        if (fromStore == null || fromStore.id != id) { return; }
        if (string.IsNullOrEmpty(description)) { description = fromStore.description; }
        price = fromStore.price;
        formattedPrice = fromStore.formattedPrice;
        currency_iso = fromStore.currency_iso;
        itemtype = fromStore.itemtype;
        json = fromStore.json;
        introductoryPrice = fromStore.introductoryPrice;
        verified = true;
    }

    public override string ToString()
    {
        return "StoreProduct{id=" + id + ", type=" + type + ", title=" + title + ", verified=" + verified + ", price=" + formattedPrice + "}";
    }
}
