/*
 * Runs an about page whose bindable commands either open external web pages or start a one-time
 * in-app purchase that removes ads. The ad view's visibility is driven by "HideAds" and "ShowAds"
 * messages on Application.Current, which the purchase flow sends around each alert so the ad view
 * is hidden while a dialog is up. MakePurchase connects to the store, asks WasItemPurchased
 * whether the product is already owned, buys and acknowledges it if not, and disconnects on every
 * exit. A true result makes PaymentCommand set IsAdFree and save the settings.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Plugin.InAppBilling;
using Xamarin.Forms;

namespace NdefTagEmulator
{
    public partial class AboutPage : ContentPage
    {
        Command linkMidanexCommand;
        Command linkMobileLprCommand;
        Command ccrCommand;
        Command isCommand;
        Command linkPrivacyCommand;
        Command paymentCommand;
        /// <summary>
        /// Resolved once in the constructor; only PaymentCommand writes to it, setting IsAdFree and
        /// then saving.
        /// </summary>
        Services.Settings settings;
        public AboutPage()
        {
            InitializeComponent();
            // Binding to the page itself lets the XAML bind directly to the command properties
            // declared below.
            BindingContext = this;
            settings = DependencyService.Get<Services.Settings>();
            // The null source argument accepts the message from any Application sender; the
            // handlers only flip adMobView's visibility.
            MessagingCenter.Subscribe<Application>(Application.Current, "HideAds", a => { adMobView.IsVisible = false; }, null);
            MessagingCenter.Subscribe<Application>(Application.Current, "ShowAds", a => { adMobView.IsVisible = true; }, null);
        }
        /// <summary>
        /// PushModalAsync is not awaited, so the catch only sees exceptions thrown while building
        /// AppsPage or starting the push.
        /// </summary>
        void Apps_Clicked(object sender, EventArgs e)
        {
            try
            {
                AppsPage p = new AppsPage();
                Navigation.PushModalAsync(p, true);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Each command here is created on the first read and cached in its field, so repeated
        /// binding reads return the same instance.
        /// </summary>
        public Command LinkMidanexCommand
        {
            get
            {
                if (linkMidanexCommand == null)
                {
                    linkMidanexCommand = new Command(() =>
                    {
                        Xamarin.Forms.Device.OpenUri(new Uri("https://vendor.example"));
                    });
                }
                return linkMidanexCommand;
            }
        }
        public Command LinkMobileLprCommand
        {
            get
            {
                if (linkMobileLprCommand == null)
                {
                    linkMobileLprCommand = new Command(() =>
                    {
                        Xamarin.Forms.Device.OpenUri(new Uri("https://play.google.com/store/apps/details?id=com.midanex.mobilelpr"));
                    });
                }
                return linkMobileLprCommand;
            }
        }
        public Command CCRCommand
        {
            get
            {
                if (ccrCommand == null)
                {
                    ccrCommand = new Command(() =>
                    {
                        Xamarin.Forms.Device.OpenUri(new Uri("https://play.google.com/store/apps/details?id=com.midanex.creditcardreader"));
                    });
                }
                return ccrCommand;
            }
        }
        public Command ISCommand
        {
            get
            {
                if (isCommand == null)
                {
                    isCommand = new Command(() =>
                    {
                        Xamarin.Forms.Device.OpenUri(new Uri("https://play.google.com/store/apps/details?id=com.midanex.IngredientsScanner"));
                    });
                }
                return isCommand;
            }
        }
        public Command PaymentCommand
        {
            get
            {
                if (paymentCommand == null)
                {
                    // Ads are hidden before the purchase starts; on success the flag is persisted
                    // first, and ShowAds is sent only after the user dismisses the thank-you
                    // alert.
                    paymentCommand = new Command(async () =>
                    {
                        MessagingCenter.Send(Application.Current, "HideAds");
                        if (await MakePurchase() == true)
                        {
                            settings.IsAdFree = true;
                            await settings.SaveSettings();
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await Application.Current.MainPage.DisplayAlert("NDEF Tag Emulator", "Thank you for your purchase! Please restart the app to remove the ads.", "OK");
                                MessagingCenter.Send(Application.Current, "ShowAds");
                            });
                        }
                    });
                }
                return paymentCommand;
            }
        }
        public Command LinkPrivacyCommand
        {
            get
            {
                if (linkPrivacyCommand == null)
                {
                    linkPrivacyCommand = new Command(() =>
                    {
                        Xamarin.Forms.Device.OpenUri(new Uri("https://vendor.example/privacy-policy-nfc-ndef-tag-emulator/"));
                    });
                }
                return linkPrivacyCommand;
            }
        }
        /// <summary>
        /// Returns true in only two cases: the product is already owned, or a new purchase comes
        /// back in the Purchased state and its acknowledgement has been awaited.
        /// </summary>
        private async Task<bool> MakePurchase()
        {
            try
            {
                string productId = "adsfree";
                var billing = CrossInAppBilling.Current;
                var connected = await billing.ConnectAsync(true);
                if (!connected)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        MessagingCenter.Send(Application.Current, "HideAds");
                        await Application.Current.MainPage.DisplayAlert("NDEF Tag Emulator", "Couldn't connect to store. Check your internet connection and try again.", "OK");
                        MessagingCenter.Send(Application.Current, "ShowAds");
                    });
                    return false;
                }
                // An existing purchase short-circuits here and skips buying again; the finally
                // block still disconnects.
                if (await WasItemPurchased(productId))
                    return true;
                var purchase = await billing.PurchaseAsync(productId, ItemType.InAppPurchase);
                if (purchase == null)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        MessagingCenter.Send(Application.Current, "HideAds");
                        await Application.Current.MainPage.DisplayAlert("NDEF Tag Emulator", "Unable to process payment. Please try again.", "OK");
                        MessagingCenter.Send(Application.Current, "ShowAds");
                    });
                }
                else
                {
                    var token = purchase.PurchaseToken;
                    // Any purchase state other than Purchased falls through to the final return
                    // false with no alert.
                    if (purchase.State == PurchaseState.Purchased)
                    {
                        await billing.AcknowledgePurchaseAsync(token);
                        return true;
                    }
                }
            }
            catch (System.Exception)
            {
                // DisplayAlert is not awaited here, unlike the other alerts, so ShowAds is sent as
                // soon as the dialog is shown rather than when it is dismissed.
                Device.BeginInvokeOnMainThread(() =>
                {
                    MessagingCenter.Send(Application.Current, "HideAds");
                    Application.Current.MainPage.DisplayAlert("NDEF Tag Emulator", "An error occured while processing payment. Please try again.", "OK");
                    MessagingCenter.Send(Application.Current, "ShowAds");
                });
            }
            finally
            {
                // Because this runs in finally, it also runs after the early returns above, so
                // every ConnectAsync is paired with a disconnect.
                await CrossInAppBilling.Current.DisconnectAsync();
            }
            return false;
        }
        /// <summary>
        /// Every exception is swallowed and yields false, so a failed query is treated as not owned
        /// and MakePurchase goes on to attempt a purchase.
        /// </summary>
        private async Task<bool> WasItemPurchased(string productId)
        {
            var billing = CrossInAppBilling.Current;
            try
            {
                var purchases = await billing.GetPurchasesAsync(ItemType.InAppPurchase);

                // The null-conditional call combined with == true turns a null purchase list into
                // false instead of an exception.
                if (purchases?.Any(p => p.ProductId == productId) == true)
                    return true;

            }
            catch (InAppBillingPurchaseException)
            {
            }
            catch (System.Exception)
            {
            }
            return false;
        }
    }
}
