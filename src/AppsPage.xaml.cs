/*
 * Shows a list of app promotions and opens a store page for whichever one is tapped. The
 * constructor binds the page to a new view model that supplies the list, and the tap handler picks
 * a store address by exact match on the tapped item's display name.
 */
using System;
using NdefTagEmulator.Models;
using NdefTagEmulator.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NdefTagEmulator
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppsPage : ContentPage
    {
        public AppsPage()
        {
            InitializeComponent();
            // This is set after InitializeComponent, so the bindings declared in XAML resolve
            // against this view model.
            BindingContext = new AppsViewModel();
        }

        void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // If the tapped item is not an AppAd, the cast yields null and reading Name
                // throws. The empty catch swallows that, and any failure from OpenUri, so the tap
                // does nothing.
                switch ((e.Item as AppAd).Name)
                {
                    case "Food Ingredients, Additives & E Numbers Scanner":
                        Device.OpenUri(
                            new System.Uri("https://play.google.com/store/apps/details?id=com.midanex.foodscanner"));
                        break;
                    case "Credit Card Reader":
                        Device.OpenUri(new System.Uri(
                            "https://play.google.com/store/apps/details?id=com.midanex.creditcardreader"));
                        break;
                    case "Mobile LPR":
                        Device.OpenUri(
                            new System.Uri("https://play.google.com/store/apps/details?id=com.midanex.mobilelpr"));
                        break;
                    case "Ingredients Scanner":
                        Device.OpenUri(new System.Uri(
                            "https://play.google.com/store/apps/details?id=com.midanex.IngredientsScanner"));
                        break;
                    // Any name not matched exactly, including one that differs only in case or
                    // spacing, opens the developer's general store page instead.
                    default:
                        Device.OpenUri(new System.Uri(
                            "https://play.google.com/store/apps/dev?id=1234567890123456789"));
                        break;
                }
            }
            catch
            {
            }
        }
    }
}
