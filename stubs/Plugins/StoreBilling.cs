// Stand-in for the store's in-app billing service (not rebuilt): it takes the licence key, offers
// every product asked about, and answers every purchase unpaid, except that a test may make the
// next one paid.
using System;
using System.Collections.Generic;

public static class StoreBilling
{
    public class Item
    {
        public string sku;
        public string price;
    }

    static string key;
    static readonly Dictionary<string, string> prices = new Dictionary<string, string>();
    static bool payNext;

    public static event Action<string> PurchaseSucceeded;

    public static void Setup(string licenceKey)
    {
        key = licenceKey;
        Console.WriteLine("[store] setup");
    }

    /// <summary>
    /// The price of the products whose sku ends with skuEnd.
    /// </summary>
    public static void SetPrice(string skuEnd, string price)
    {
        prices[skuEnd] = price;
    }

    /// <summary>
    /// Every requested sku, with its price (empty when none was given).
    /// </summary>
    public static List<Item> QueryProducts(IEnumerable<string> skus)
    {
        var items = new List<Item>();
        foreach (string sku in skus)
        {
            var item = new Item();
            item.sku = sku;
            item.price = "";
            foreach (var price in prices)
            {
                if (sku.EndsWith(price.Key))
                {
                    item.price = price.Value;
                }
            }
            items.Add(item);
        }
        return items;
    }

    /// <summary>
    /// Unpaid unless PayNextPurchase was called since the last purchase; only a paid one raises
    /// PurchaseSucceeded.
    /// </summary>
    public static void Purchase(string sku)
    {
        bool paid = payNext;
        payNext = false;
        Console.WriteLine("[store] purchase " + sku + (paid ? ": paid" : ": unpaid"));
        if (paid && PurchaseSucceeded != null)
        {
            PurchaseSucceeded(sku);
        }
    }

    /// <summary>
    /// For tests only: the very next purchase is paid.
    /// </summary>
    public static void PayNextPurchase()
    {
        payNext = true;
    }

    /// <summary>
    /// Forgets the key, the prices, the paid flag and every handler.
    /// </summary>
    public static void Reset()
    {
        key = null;
        prices.Clear();
        payNext = false;
        PurchaseSucceeded = null;
    }
}
