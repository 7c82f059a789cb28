// Stand-in for the app store's billing service (used by src/IAP.cs): nothing is paid; a product is owned only when a test calls SetOwned.
using System;
using System.Collections.Generic;

namespace Stubs.Store
{
    public static class StoreService
    {
        private static readonly HashSet<string> products = new HashSet<string>();
        private static readonly HashSet<string> owned = new HashSet<string>();

        /// <summary>Knows the given products and is ready at once.</summary>
        public static void Initialize(IEnumerable<string> productIds)
        {
            foreach (string id in productIds)
                products.Add(id);
            IsReady = true;
        }

        public static bool IsReady { get; private set; }

        /// <summary>"$2.99" for a known product once ready, else null.</summary>
        public static string GetPriceText(string productId)
        {
            return IsReady && productId != null && products.Contains(productId) ? "$2.99" : null;
        }

        /// <summary>Answers at once: true only when the product is owned, else false (unpaid).</summary>
        public static void Purchase(string productId, Action<bool> onResult)
        {
            onResult?.Invoke(IsOwned(productId));
        }

        /// <summary>Answers at once: true only when the product is owned.</summary>
        public static void Restore(string productId, Action<bool> onResult)
        {
            onResult?.Invoke(IsOwned(productId));
        }

        /// <summary>Only a test's own call uses this.</summary>
        public static void SetOwned(string productId, bool isOwned)
        {
            if (isOwned)
                owned.Add(productId);
            else
                owned.Remove(productId);
        }

        public static void Reset()
        {
            products.Clear();
            owned.Clear();
            IsReady = false;
        }

        private static bool IsOwned(string productId)
        {
            return productId != null && owned.Contains(productId);
        }
    }
}
