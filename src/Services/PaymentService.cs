/*
 * Runs a one-time in-app purchase through the billing plugin and reports the outcome as a
 * PurchaseResult. MakePurchase connects to the store, checks existing purchases through
 * WasItemPurchased, and only then starts a new purchase and acknowledges it. The store connection
 * is closed in the finally block on every exit path, including the early returns. Failures are
 * shown to the user as alerts on the main thread, bracketed by HideAds and ShowAds messages, and
 * are never rethrown to the caller.
 */
using System.Linq;
using System.Threading.Tasks;
using Plugin.InAppBilling;
using Xamarin.Forms;

namespace NdefTagEmulator.Services
{
    /// <summary>
    /// Outcome of MakePurchase: Success means the item is owned, and ShowSuccessMessage is set only
    /// when it was bought during this call rather than found among earlier purchases.
    /// </summary>
    public class PurchaseResult
    {
        public bool Success { get; set; }
        public bool ShowSuccessMessage { get; set; }
    }

    public class PaymentService
    {
        public static async Task<PurchaseResult> MakePurchase(string productId)
        {
            try
            {
                var connected = await CrossInAppBilling.Current.ConnectAsync();

                if (!connected)
                {
                    //we are offline or can't connect, don't try to purchase
                    Device.BeginInvokeOnMainThread(async () => {
                        MessagingCenter.Send(Application.Current, "HideAds");
                        await Application.Current.MainPage.DisplayAlert("NDEF Tag Emulator", $"Couldn't connect to store. Check your internet connection and try again.", "OK");
                        MessagingCenter.Send(Application.Current, "ShowAds");
                    });
                    // Returning here still runs the finally block, so DisconnectAsync is called
                    // even though ConnectAsync reported no connection.
                    return new PurchaseResult { Success = false };
                }

                // An item that is already owned counts as success without a new charge;
                // ShowSuccessMessage stays false so callers can skip the thank-you alert.
                var alreadyPurchased = await WasItemPurchased(productId);
                if(alreadyPurchased)
                {
                    return new PurchaseResult { Success = true };
                }

                //try to purchase item
                var purchase = await CrossInAppBilling.Current.PurchaseAsync(productId, ItemType.InAppPurchase);

                if (purchase == null)
                {
                    //Not purchased, alert the user
                    Device.BeginInvokeOnMainThread(async () => {
                        MessagingCenter.Send(Application.Current, "HideAds");
                        await Application.Current.MainPage.DisplayAlert("NDEF Tag Emulator", $"Unable to process payment. Please try again.", "OK");
                        MessagingCenter.Send(Application.Current, "ShowAds");
                    });
                }
                else
                {
                    var productNmumber = purchase.Id;
                    var token = purchase.PurchaseToken;

                    // A purchase in any state other than Purchased is not acknowledged and falls
                    // through to the Success = false result at the end.
                    if(purchase.State == PurchaseState.Purchased)
                    {
                        //it is purchsed
                        await CrossInAppBilling.Current.AcknowledgePurchaseAsync(purchase.PurchaseToken);

                        return new PurchaseResult { Success = true, ShowSuccessMessage = true};
                    }
                }
            }
            catch (System.Exception ex)
            {
                //Something bad has occurred, alert the user
                Device.BeginInvokeOnMainThread(async () => {
                    MessagingCenter.Send(Application.Current, "HideAds");
                    await Application.Current.MainPage.DisplayAlert("NDEF Tag Emulator", $"An error occured while processing payment. Please try again.", "OK");
                    MessagingCenter.Send(Application.Current, "ShowAds");
                });
            }
            finally
            {
                await CrossInAppBilling.Current.DisconnectAsync();
            }

            return new PurchaseResult { Success = false };
        }

        /// <summary>
        /// Returns true when any in-app purchase on the account has the given product id; a null
        /// purchase list counts as not purchased.
        /// </summary>
        static async Task<bool> WasItemPurchased(string productId)
        {
            //check purchases
            var purchases = await CrossInAppBilling.Current.GetPurchasesAsync(ItemType.InAppPurchase);

            //check for null just incase
            if (purchases?.Any(p => p.ProductId == productId) ?? false)
            {
                //Purchase restored. Access provided by state
                return true;
            }
            return false;
        }

    }
}
