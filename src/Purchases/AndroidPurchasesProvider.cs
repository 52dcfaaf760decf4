using System;
using System.Collections.Generic;
using Messages;

namespace DragonPop.Purchases
{

/// <summary>
/// Buys through the store's billing service, set up with the game's licence key.
/// </summary>
public class AndroidPurchasesProvider : IPurchasesProvider
{
    private MessageBus    messages;
    private List<Product> products = new List<Product>();
    private bool          setup;

    public AndroidPurchasesProvider(string key)
    {
        StoreBilling.Setup(key);
        StoreBilling.PurchaseSucceeded += OnPurchaseSucceeded;
    }

    public bool CanMakePurchases
    {
        get { return setup; }
    }

    public List<Product> Products
    {
        get { return products; }
    }

    /// <summary>
    /// Keeps the requested products that the store offers, at the store's prices.
    /// </summary>
    public void Setup(MessageBus messages, List<ProductRequest> requests)
    {
        this.messages = messages;

        foreach (StoreBilling.Item item in StoreBilling.QueryProducts(requests.ConvertAll(request => request.sku)))
        {
            ProductRequest request = requests.Find(r => r.sku == item.sku);
            if (request != null)
            {
                products.Add(new Product(item.sku, item.price, request.award));
            }
        }

        setup = true;
    }

    /// <summary>
    /// Returns whether the purchase was started; the message follows only if it is paid.
    /// </summary>
    public bool MakePurchase(string sku)
    {
        if (!setup || FindProduct(sku) == null)
        {
            return false;
        }

        StoreBilling.Purchase(sku);
        return true;
    }

    private Product FindProduct(string sku)
    {
        return products.Find(product => product.sku == sku);
    }

    private void OnPurchaseSucceeded(string sku)
    {
        Product product = FindProduct(sku);
        if (product != null && messages != null)
        {
            messages.SendMessage(new MadePurchaseMessage(new Transaction(product)));
        }
    }
}

/// <summary>
/// For builds that must not buy anything: it can't purchase and lists no products.
/// </summary>
public class NullPurchasesProvider : IPurchasesProvider
{
    public bool CanMakePurchases
    {
        get { return false; }
    }

    public List<Product> Products
    {
        get { return new List<Product>(); }
    }

    public void Setup(MessageBus messages, List<ProductRequest> requests)
    {
    }

    public bool MakePurchase(string sku)
    {
        return false;
    }
}

}
