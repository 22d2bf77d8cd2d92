/*
 * Holds one in-app purchase product, with its store id, numeric value and purchase type, and turns
 * a JSON response into a list of such products sorted by value.
 */
using QuaroNor;
using QuaroNor.Parse;
using Pathfinding.Serialization.JsonFx;
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing;

public class IAPProduct {

    public string productId;
    public int value;
    public ProductType productType;

    public IAPProduct() {
    }

    public IAPProduct(string id, int value, ProductType type = ProductType.Consumable) {
        this.productId = id;
        this.productType = type;
        this.value = value;
    }

    internal static List<IAPProduct> parse(string jsonData) {
        IAPProductResponse products = JsonReader.Deserialize<IAPProductResponse>(jsonData);
        // The list is sorted in place by ascending value, so values 500, 100, 1000 come back as
        // 100, 500, 1000.
        products.result.Sort((a, b) => a.value.CompareTo(b.value));
        foreach (IAPProduct iap in products.result) {
            Utils.Log("IAPProduct", "id=" + iap.productId + " value=" + iap.value + " type=" + iap.productType);
        }
        return products.result;
    }
}
