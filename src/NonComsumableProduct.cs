/*
 * Plain data for non-consumable store products, plus a wrapper that holds a list of them.
 */
using System.Collections.Generic;
using UnityEngine;

public class NonComsumableProduct {

    public string productId;
    public string title;
    public string description;
    public string localizedPrice;
}

public class ListNonConsumableProducts {

    public List<NonComsumableProduct> products;
}
