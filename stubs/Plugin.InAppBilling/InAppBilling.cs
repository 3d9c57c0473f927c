// Stand-in for the Plugin.InAppBilling package (not served here): the phone's store billing.
// It answers unpaid: the store connects, owns nothing, and a purchase does not go through.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
    public enum ItemType { InAppPurchase, Subscription }

    public enum PurchaseState { Purchased, Canceled, Pending }

    public class InAppBillingPurchase
    {
        public string Id { get; set; }
        public string ProductId { get; set; }
        public string PurchaseToken { get; set; }
        public PurchaseState State { get; set; }
    }

    public class InAppBillingPurchaseException : System.Exception
    {
    }

    public class InAppBilling
    {
        public Task<bool> ConnectAsync(bool enablePendingPurchases = true) => Task.FromResult(true);

        public Task DisconnectAsync() => Task.CompletedTask;

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType) =>
            Task.FromResult<IEnumerable<InAppBillingPurchase>>(new List<InAppBillingPurchase>());

        /// <summary>
        /// Returns null for every product without any store dialog, whereas the real plugin
        /// launches the store's purchase flow.
        /// </summary>
        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType) =>
            Task.FromResult<InAppBillingPurchase>(null);

        public Task<bool> AcknowledgePurchaseAsync(string purchaseToken) => Task.FromResult(false);
    }

    public static class CrossInAppBilling
    {
        public static InAppBilling Current { get; } = new InAppBilling();
    }
}
