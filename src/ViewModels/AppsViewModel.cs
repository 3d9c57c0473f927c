/*
 * Lists a fixed set of app ads and sells a one-time in-app purchase that turns ads off. Each
 * command is created on its first get, and later gets return the same instance. The payment
 * command calls MakePurchase, which connects to the store, treats an item already owned as a
 * success and otherwise starts a new purchase. On success, the command sets IsAdFree on the shared
 * Settings and saves them. The close command only dismisses the modal page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NdefTagEmulator.Models;
using Plugin.InAppBilling;
using Xamarin.Forms;
using NdefTagEmulator.Services;

namespace NdefTagEmulator.ViewModels
{
    /// <summary>
    /// View model for ads and commerce
    /// </summary>
    public class AppsViewModel : BaseViewModel
    {
        /// <summary>
        /// Stays null until PaymentCommand is first read, and is then reused for the life of the
        /// view model.
        /// </summary>
        private Command paymentCommand;
        
        private Command closeCommand;

        /// <summary>
        /// Resolved once in the constructor; only the payment command writes to it.
        /// </summary>
        private readonly Settings settings;
        
        public AppsViewModel()
        {
            // The four ads are built in the constructor, so the list is ready before any binding
            // reads Apps.
            this.Apps = new List<AppAd>
            {
                new AppAd()
                {
                    Name = "Food Ingredients, Additives & E Numbers Scanner",
                    Description = "Are you confused by the chemical names in your foods? Do you want to be sure that you are using the best food products for you and your family?" +
                    " You no longer need to have a degree in Chemistry in order to read the labels. Ingredients scanner is your clever shopping assistant that saves you time.",
                    Image = "food_scanner_icon.png"
                },
                new AppAd()
                {
                    Name = "Credit Card Reader",
                    Description = "Read contactless credit and debit cards! The Contactless Credit Card NFC Reader application is compliant" +
                    " with the EMV specification. It is designed to support and read all types of contactless credit and debit cards." +
                    " You could use it to easily copy your card data to other applications when you need that or just for fun.",
                    Image = "card_reader_icon.png"
                },
                new AppAd()
                {
                    Name = "Mobile LPR",
                    Description = "Scan and track any car license plate with your phone! LPR technology for vehicles fits any sector where safety and efficiency in license plate recognition is required." +
                    " Thanks to our technology created with advanced deep learning algorithms our app allows the reading and recognition of different license plate formats depending on the country it belongs.",
                    Image = "mobile_lpr_icon.png"
                },
                new AppAd()
                {
                    Name = "Ingredients Scanner",
                    Description = "App for everyone that want to live healthier! Just point, wait for a few seconds and you will" +
                    " get a list with different colors. Red means that the ingredient is potentially dangerous, orange – there is some" +
                    " information for possible irritations or problems, green – safe to use.",
                    Image = "ingredients_scanner_icon.png"
                }
            };

            this.settings = DependencyService.Get<Settings>();
        }

        /// <summary>
        /// Gets or sets the list of available ads
        /// </summary>
        /// <value>The apps.</value>
        public List<AppAd> Apps { get; set; }

        /// <summary>
        /// Gets the payment command
        /// </summary>
        /// <value>The payment command.</value>
        public Command PaymentCommand
        {
            get
            {
                // The ?? assignment creates the command on the first get only, so a bound control
                // always gets the same instance.
                return this.paymentCommand ?? (this.paymentCommand = new Command(async () =>
                {
                    // True covers both a fresh purchase and an item found among past purchases, so
                    // both paths set and save the ad-free flag.
                    if (await this.MakePurchase())
                    {
                        this.settings.IsAdFree = true;

                        // The flag is persisted before the alert is shown, and the alert tells the
                        // user to restart the app.
                        await this.settings.SaveSettings();

                        // The alert is posted to the main thread because this code runs after
                        // several awaits.
                        Device.BeginInvokeOnMainThread(() =>
                            Application.Current.MainPage.DisplayAlert(
                                "NDEF Tag Emulator",
                                "Thank you for your purchase! Please restart the app to remove the ads.",
                                "OK"));
                    }
                }));
            }
        }

        /// <summary>
        /// Gets the close command
        /// </summary>
        /// <value>The close command.</value>
        public Command CloseCommand
        {
            get
            {
                return this.closeCommand ?? (this.closeCommand = new Command(async () =>
                {
                    // Pops the top modal page with animation.
                    await Application.Current.MainPage.Navigation.PopModalAsync(true);
                }));
            }
        }

        private async Task<bool> MakePurchase()
        {
            try
            {
                // The same id is checked against past purchases in WasItemPurchased and then
                // passed to PurchaseAsync.
                var productId = "adsfree";

                //make sure we can connect to the store
                var connected = await CrossInAppBilling.Current.ConnectAsync();
                // If the store connection fails, the method shows an alert and returns false, and
                // the finally block still disconnects.
                if (!connected)
                {
                    Device.BeginInvokeOnMainThread(() =>
                            Application.Current.MainPage.DisplayAlert(
                                "NDEF Tag Emulator",
                                "Couldn't connect to store. Check your internet connection and try again.",
                                "OK"));
                    return false;
                }

                // An item already owned returns true before PurchaseAsync, so the user is not
                // asked to buy it again.
                if (await this.WasItemPurchased(productId))
                    return true;
                
                //Try to purchase an item
                var purchase = await CrossInAppBilling.Current.PurchaseAsync(productId, ItemType.InAppPurchase);
                
                //Possibility that a null came through.
                if (purchase == null)
                {
                    //did not purchase
                    Device.BeginInvokeOnMainThread(() =>
                            Application.Current.MainPage.DisplayAlert(
                                "NDEF Tag Emulator",
                                "Unable to process payment. Please try again.",
                                "OK"));
                }
                else
                {
                    var id = purchase.Id;
                    var token = purchase.PurchaseToken;

                    // Only the Purchased state counts as success; any other state falls through to
                    // return false with no alert.
                    if (purchase.State == PurchaseState.Purchased)
                        return true;
                }
            }
            catch (Exception)
            {
                // Any exception from connecting or purchasing ends here with a generic alert, and
                // the method returns false.
                Device.BeginInvokeOnMainThread(() =>
                            Application.Current.MainPage.DisplayAlert(
                                "NDEF Tag Emulator",
                                "An error occured while processing payment. Please try again.",
                                "OK"));
            }
            finally
            {
                // Runs on every exit, including the early returns and the exception path, so each
                // ConnectAsync is followed by a disconnect.
                await CrossInAppBilling.Current.DisconnectAsync();
            }
            return false;
        }

        /// <summary>
        /// Returns true only if a past in-app purchase has a ProductId equal to productId. It
        /// expects the caller to have already connected to the store.
        /// </summary>
        private async Task<bool> WasItemPurchased(string productId)
        {
            //Check purchases
            var billing = CrossInAppBilling.Current;
            try
            {
                var purchases = await billing.GetPurchasesAsync(ItemType.InAppPurchase);

                //Check for null just incase
                if (purchases?.Any(p => p.ProductId == productId) ?? false)
                {
                    return true;
                }
            }
            catch (InAppBillingPurchaseException)
            {
            }
            catch (Exception)
            {
            }

            // Exceptions from GetPurchasesAsync are swallowed and reported as not purchased, so
            // MakePurchase goes on to attempt a new purchase.
            return false;
        }
    }
}
