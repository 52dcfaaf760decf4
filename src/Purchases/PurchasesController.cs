/*
 * Manages the player's gem balance and store purchases. It hands a list of six gem product
 * requests to the configured provider, credits gems when a purchase with a gem award completes,
 * and spends gems on life refills and extra bubbles. Each balance change saves the user data and
 * sends PurchasesChangedMessage. The balance lives in the purchases section of the loaded user
 * data, so UserdataController must be set up first or a fresh default is used instead.
 */
using System;
using System.Collections.Generic;
using Messages;
using Larva;

namespace DragonPop.Purchases
{

/// <summary>
/// Award attached to a gem product: its tier, its gem amount and a popular flag.
/// </summary>
public class GemsAward
{
    public readonly int  tier;
    public readonly int  gems;
    public readonly bool popular;

    public GemsAward(int tier, int gems, bool popular)
    {
        this.tier    = tier;
        this.gems    = gems;
        this.popular = popular;
    }

    override public string ToString()
    {
        return String.Format("GemsAward: [tier = {0}, gems = {1}, popular = {2}]", tier, gems, popular);
    }
}

public class PurchasesController : MessageBehaviour
{
    public class Settings
    {
        public IPurchasesProvider provider;
    }

    [Inject]
    public Settings Defaults
    {
        get; set;
    }

    [Inject]
    public UserdataController UserdataController
    {
        get; set;
    }

    [Inject]
    public LivesController LivesController
    {
        get; set;
    }

    public bool CanMakePurchases
    {
        get { return provider == null ? false : provider.CanMakePurchases; }
    }

    public List<Product> Products
    {
        get { return provider == null ? new List<Product>() : provider.Products; }
    }

    public List<Product> GemsProducts
    {
        get { return QueryProductsByAwardType(typeof(GemsAward)); }
    }

    public int Gems
    {
        get { return userdata.gems; }
    }


    public bool CanBuyRefill
    {
        // A balance exactly equal to the cost is enough: 10 gems buys a refill and leaves 0.
        get { return RefillCost <= Gems; }
    }

    public int RefillCost
    {
        get { return refillCost; }
    }

    private const int refillCost = 10;


    public bool CanBuyBubbles
    {
        get { return BubblesCost <= Gems; }
    }

    public int BubblesCost
    {
        get { return bubblesCost; }
    }

    public int BubblesAwarded
    {
        get { return bubblesAwarded; }
    }

    private const int bubblesCost    = 12;
    private const int bubblesAwarded = 5;


    private IPurchasesProvider provider;
    private Userdata.Purchases userdata;

    /// <summary>
    /// Handed to the provider in Setup; tier 4 is the only one flagged popular.
    /// </summary>
    private readonly ProductRequest[] productRequests =
    {
        new ProductRequest("com.velvevan.dragonvalepop.gems_t1", true, new GemsAward(1, 10,  false)),
        new ProductRequest("com.velvevan.dragonvalepop.gems_t2", true, new GemsAward(2, 32,  false)),
        new ProductRequest("com.velvevan.dragonvalepop.gems_t3", true, new GemsAward(3, 68,  false)),
        new ProductRequest("com.velvevan.dragonvalepop.gems_t4", true, new GemsAward(4, 120, true )),
        new ProductRequest("com.velvevan.dragonvalepop.gems_t5", true, new GemsAward(5, 250, false)),
        new ProductRequest("com.velvevan.dragonvalepop.gems_t6", true, new GemsAward(6, 650, false))
    };

    public override void Setup()
    {
        base.Setup();

        if (Defaults != null)
        {
            provider = Defaults.provider;
            if (provider != null)
            {
                // Passes a new list, so the provider cannot change the array held here.
                provider.Setup(Messages, new List<ProductRequest>(productRequests));
            }
        }

        if (UserdataController != null && UserdataController.TheUserdata != null && UserdataController.TheUserdata.purchases != null)
        {
            userdata = UserdataController.TheUserdata.purchases;
        }
        else
        {
            // A fresh instance keeps gem reads and spends working when no loaded user data is
            // reachable.
            userdata = new Userdata.Purchases();
        }
    }

    public bool MakePurchase(string sku)
    {
        if (provider != null)
        {
            return provider.MakePurchase(sku);
        }

        return false;
    }

    public List<Product> QueryProductsByAwardType(Type awardType)
    {
        List<Product> products = new List<Product>();
        foreach (Product product in Products)
        {
            // The type must match exactly, so subclasses of the award type are not returned;
            // products without an award are skipped.
            if (product.award != null && product.award.GetType() == awardType)
            {
                products.Add(product);
            }
        }

        // For the requests defined here, the SKUs differ only in their final tier digit, so this
        // sort lists gem tiers 1 to 6 in order.
        products.Sort((Product x, Product y) => x.sku.CompareTo(y.sku));

        return products;
    }

    [MessageAttribute]
    public void OnGetPurchasesState(GetPurchasesStateMessage message)
    {
        PurchasesController.PurchasesState state = message.state;
        // Answers the query by filling the state object carried in the message.
        state.gems = userdata.gems;
    }

    [MessageAttribute]
    public void OnMadePurchase(MadePurchaseMessage message)
    {
        bool purchasesChanged = false;

        // Awards of other types, or no award, leave the balance unchanged and trigger no save or
        // message.
        GemsAward gemsAward = message.transaction.product.award as GemsAward;
        if (gemsAward != null)
        {
            userdata.gems += gemsAward.gems;
            purchasesChanged = true;
        }

        if (purchasesChanged)
        {
            if (UserdataController != null)
            {
                UserdataController.Save();
            }

            SendMessage(new PurchasesChangedMessage());
        }
    }

    public void BuyRefill()
    {
        if (LivesController == null || !CanBuyRefill)
        {
            return;
        }

        // Gems are spent only after the refill succeeds, so a refused refill costs nothing.
        if (!LivesController.RefillLives())
        {
            return;
        }

        userdata.gems -= refillCost;

        if (UserdataController != null)
        {
            UserdataController.Save();
        }

        SendMessage(new PurchasesChangedMessage());
    }

    public void BuyBubbles()
    {
        if (!CanBuyBubbles)
        {
            return;
        }

        // Sent before the gems are deducted; PreviewController appends five colors to its queue on
        // this message. The deduction happens whether or not any handler acts on it.
        SendMessage(new BubblesPurchasedMessage(BubblesAwarded));

        userdata.gems -= bubblesCost;

        if (UserdataController != null)
        {
            UserdataController.Save();
        }

        SendMessage(new PurchasesChangedMessage());
    }


    public class PurchasesState
    {
        public int gems;
    }
}

}
