// Stand-in for the in-app billing plugin; no store exists here, so it answers unpaid.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
    public enum ItemType
    {
        InAppPurchase,
        Subscription
    }

    public enum PurchaseState
    {
        Purchased,
        Canceled,
        Refunded,
        Purchasing,
        Failed,
        Restored,
        Deferred,
        FreeTrial,
        PaymentPending,
        Unknown
    }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }
        public string Id { get; set; }
        public DateTime TransactionDateUtc { get; set; }
        public string TransactionIdentifier { get; set; }
        public string ApplicationUsername { get; set; }
        public bool AutoRenewing { get; set; }
        public bool IsAcknowledged { get; set; }
        public string OriginalJson { get; set; }
        public string Payload { get; set; }
        public string PurchaseToken { get; set; }
        public int Quantity { get; set; }
        public PurchaseState State { get; set; }
    }

    public class InAppBillingProduct
    {
        public string ProductId { get; set; }
        public string Name { get; set; }
        public string LocalizedPrice { get; set; }
    }

    public interface IInAppBilling
    {
        Task<bool> ConnectAsync(bool enablePendingPurchases = true);
        Task DisconnectAsync();
        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);
        Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType);
    }

    public static class CrossInAppBilling
    {
        public static IInAppBilling Current { get; } = new BillingStandIn();
    }

    // What CrossInAppBilling.Current is. It holds no purchase and lets no purchase through until a
    // test calls AllowNextPurchase or AddPurchase; nothing in the app or the launcher may call them.
    public class BillingStandIn : IInAppBilling
    {
        private readonly List<InAppBillingPurchase> purchases = new List<InAppBillingPurchase>();
        private bool allowNextPurchase;

        // Test-only: the next PurchaseAsync succeeds with a Purchased purchase dated now.
        public void AllowNextPurchase()
        {
            lock (purchases)
            {
                allowNextPurchase = true;
            }
        }

        // Test-only: puts a purchase in the list that GetPurchasesAsync returns.
        public void AddPurchase(InAppBillingPurchase purchase)
        {
            lock (purchases)
            {
                purchases.Add(purchase);
            }
        }

        // Test-only: a store account with no purchases, as before any test set one.
        public void Reset()
        {
            lock (purchases)
            {
                purchases.Clear();
                allowNextPurchase = false;
            }
        }

        /// <summary>
        /// Reports a connection at once and connects to nothing; the plugin connects to the
        /// device's store service here.
        /// </summary>
        public Task<bool> ConnectAsync(bool enablePendingPurchases = true)
        {
            return Task.FromResult(true);
        }

        public Task DisconnectAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// itemType is ignored, so every purchase added or bought comes back, as a copy of the
        /// list, whichever type is asked for; the plugin asks the store for that type only.
        /// </summary>
        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
        {
            lock (purchases)
            {
                return Task.FromResult<IEnumerable<InAppBillingPurchase>>(purchases.ToList());
            }
        }

        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
        {
            // One catalogue entry per requested id; a price is not a purchase.
            IEnumerable<InAppBillingProduct> products = (productIds ?? new string[0])
                .Select(id => new InAppBillingProduct { ProductId = id, Name = id, LocalizedPrice = "£1.99" })
                .ToList();
            // Every id gets this fixed price and its own id as name, known or not; the plugin
            // returns only products the store lists.
            return Task.FromResult(products);
        }

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType)
        {
            lock (purchases)
            {
                if (!allowNextPurchase)
                {
                    return Task.FromResult<InAppBillingPurchase>(null);
                }

                allowNextPurchase = false;
                string id = Guid.NewGuid().ToString();
                InAppBillingPurchase purchase = new InAppBillingPurchase
                {
                    ProductId = productId,
                    Id = id,
                    TransactionDateUtc = DateTime.UtcNow,
                    TransactionIdentifier = id,
                    AutoRenewing = itemType == ItemType.Subscription,
                    IsAcknowledged = true,
                    PurchaseToken = id,
                    Quantity = 1,
                    State = PurchaseState.Purchased
                };
                purchases.Add(purchase);
                return Task.FromResult(purchase);
            }
        }
    }
}
