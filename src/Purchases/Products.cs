using System;
using System.Collections.Generic;
using Messages;

namespace DragonPop.Purchases
{

/// <summary>
/// The store's interface: set up with the wanted products, then lists the ones the store offers
/// and starts purchases. A paid purchase is announced with a MadePurchaseMessage.
/// </summary>
public interface IPurchasesProvider
{
    bool CanMakePurchases { get; }
    List<Product> Products { get; }

    void Setup(MessageBus messages, List<ProductRequest> requests);
    bool MakePurchase(string sku);
}

/// <summary>
/// A product the game asks the store for; award is what a purchase of it gives.
/// </summary>
public class ProductRequest
{
    public readonly string sku;
    public readonly bool   consumable;
    public readonly object award;

    public ProductRequest(string sku, bool consumable, object award)
    {
        this.sku        = sku;
        this.consumable = consumable;
        this.award      = award;
    }
}

/// <summary>
/// A product the store offers, with the price it shows.
/// </summary>
public class Product
{
    public readonly string sku;
    public readonly string price;
    public readonly object award;

    public Product(string sku, string price, object award)
    {
        this.sku   = sku;
        this.price = price;
        this.award = award;
    }
}

public class Transaction
{
    public readonly Product product;

    public Transaction(Product product)
    {
        this.product = product;
    }
}

public class MadePurchaseMessage : Message
{
    public readonly Transaction transaction;

    public MadePurchaseMessage(Transaction transaction)
    {
        this.transaction = transaction;
    }
}

}
