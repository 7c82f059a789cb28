using System;
using Stubs.Store;

/// <summary>
/// In-app purchase of the full version through the store service. Only a purchase or restore that
/// the store confirms makes the account full.
/// </summary>
public static class IAP
{
    const string PRODUCT_FULL = "studio.rendanor.snowman.full";

    public static void Init()
    {
        StoreService.Initialize(new string[] { PRODUCT_FULL });
    }

    public static bool IsReady()
    {
        return StoreService.IsReady;
    }

    /// <summary>
    /// The store's price text, null while the store is not ready or for an unknown product.
    /// </summary>
    public static string GetProductPrice(string productId)
    {
        return StoreService.GetPriceText(productId);
    }

    /// <summary>
    /// onComplete gets the product id on success, null on failure.
    /// </summary>
    public static void Purchase(string productId, Action<string> onComplete)
    {
        StoreService.Purchase(productId, (ok) => { OnResult(productId, ok, onComplete); });
    }

    /// <summary>
    /// onComplete gets the product id when the product is owned, null otherwise.
    /// </summary>
    public static void RestorePurchase(string productId, Action<string> onComplete)
    {
        StoreService.Restore(productId, (ok) => { OnResult(productId, ok, onComplete); });
    }

    static void OnResult(string productId, bool ok, Action<string> onComplete)
    {
        if (ok && productId == PRODUCT_FULL)
        {
            ACCOUNT.SetFull();
        }
        if (onComplete != null)
        {
            onComplete(ok ? productId : null);
        }
    }
}
