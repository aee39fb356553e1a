// Stands in for the in-app purchase service (StoreManager, SKProduct, PurchaseCenter): nothing is owned, the store cannot be used and purchases fail, unless a test sets the statics below.
using System;
using System.Collections.Generic;

public class SKProduct : NSObject
{
	public SKProduct(string productIdentifier)
	{
		this.productIdentifier = productIdentifier;
	}

	public string productIdentifier { get; private set; }
}

public class StoreManager : NSObject
{
	static readonly StoreManager shared = new StoreManager();

	// Test settings: whether the store offers its products, and whether a purchase goes through.
	public static bool StoreAvailable = false;
	public static bool PurchasesSucceed = false;

	// Owned quantity per product id (none unless a purchase succeeded or a test put some here).
	public static readonly Dictionary<string, int> Quantities = new Dictionary<string, int>();

	public static StoreManager sharedStoreManager()
	{
		return shared;
	}

	// Would connect to the store: there is none.
	public void start()
	{
	}

	public bool canUseStore
	{
		get { return StoreAvailable; }
	}

	public int productQuantity(string productId)
	{
		int quantity;
		return Quantities.TryGetValue(productId, out quantity) ? quantity : 0;
	}

	// Uses up owned items; false if not enough are owned.
	public bool consumeProduct(string productId, int quantity)
	{
		int owned = productQuantity(productId);
		if (owned < quantity)
		{
			return false;
		}
		Quantities[productId] = owned - quantity;
		return true;
	}

	// The product as offered by the store, or null when the store offers nothing.
	public SKProduct getProductWithId(string productId)
	{
		return StoreAvailable ? new SKProduct(productId) : null;
	}

	// Posts STORE_PURCHASE_FAILED (or, if a test lets purchases through, adds one item and posts STORE_PURCHASE_SUCCEEDED), with userInfo "productId".
	public void buy(string productId)
	{
		NSDictionary userInfo = NSDictionary.dictionaryWithObject(productId, "productId");
		if (PurchasesSucceed)
		{
			Quantities[productId] = productQuantity(productId) + 1;
			NSNotificationCenter.defaultCenter().postNotificationName("STORE_PURCHASE_SUCCEEDED", this, userInfo);
		}
		else
		{
			NSNotificationCenter.defaultCenter().postNotificationName("STORE_PURCHASE_FAILED", this, userInfo);
		}
	}
}

public static class PurchaseCenter
{
	// Purchases are disabled on this platform (the game then hides what it would sell); a test may set it to false.
	public static bool WP7DisabledPurchases = true;

	// The "purchases are returning soon" offer of free items is not running.
	public static bool WP8PurchasesReturningSoon = false;

	public static void Initialize()
	{
	}

	// Gives nothing: the offer is declined at once.
	public static void WP8ShowPopupAndGiveFreePurchases(Action onGranted, Action onCancelled)
	{
		onCancelled();
	}
}
