/*
 * Main screen of an NDEF tag emulator. It loads the saved default tag text and emulation mode from
 * a shared Settings service, and it starts emulation through the platform NFC service. Emulation
 * can start by itself on launch, and a rating prompt appears on certain launch counts. The history
 * feature sits behind a one-time purchase. Ads are hidden while any dialog or picker is open and
 * shown again afterwards, using "HideAds"/"ShowAds" messages that this page both sends and
 * subscribes to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using NdefTagEmulator.Controls;
using NdefTagEmulator.Services;
using NdefTagEmulator.Models;
using NdefTagEmulator.Interfaces;

namespace NdefTagEmulator {
    public partial class MainPage : ContentPage {
        /// <summary>
        /// Created lazily by RateCommand, so every binding that reads it gets the same instance.
        /// </summary>
        Command rateCommand;

        List<string> emulationModes;
        /// <summary>
        /// Backing value for EmulationMode, loaded from settings at construction. It stays in step
        /// with settings.EmulationMode through the setter.
        /// </summary>
        int emulationMode;

        /// <summary>
        /// Snapshot of the run counter taken before it is incremented, so OnAppearing checks the
        /// count of the current launch.
        /// </summary>
        int runCount;
        /// <summary>
        /// Static, so it is shared by every instance, but each constructor resets it. As a result,
        /// a newly built page can prompt once, while repeated appearances of the same page do not
        /// prompt again.
        /// </summary>
        static bool isRateDisplayed;
        /// <summary>
        /// Re-entrancy guard for History_Clicked. It covers only the purchase step, because
        /// navigation is queued to the main thread and the finally block runs first.
        /// </summary>
        bool isProcessing;

        Settings settings;

        public MainPage() {
            InitializeComponent();

			MessagingCenter.Subscribe<Application>(Application.Current, "HideAds", (a) => {
                adMobView.IsVisible = false;
            });

			MessagingCenter.Subscribe<Application>(Application.Current, "ShowAds", (a) => {
                adMobView.IsVisible = true;
            });

            // Settings has to be resolved before BindingContext is set, since the EmulationMode
            // getter and setter depend on it.
            settings = DependencyService.Get<Settings>();
            emulationMode = settings.EmulationMode;
            BindingContext = this;

            List<TagModel> tags = settings.GetTags();
            if (tags.Any(t => t.IsDefault)) {
                // When more than one tag is marked default, the first one in list order is used.
                tbTag.Text = tags.FirstOrDefault(t => t.IsDefault).Data;
            }

            runCount = settings.RunCount;
            try {
                // On launches numbered 4, 7, 15, 27, 42, 63, 88 or 99, auto-emulation is skipped
                // so the rating prompt is not covered, unless the app is already rated. For
                // example, with RunCount 7 and IsRated false, Emulate_Clicked is not called.
                if (!(settings.RunCount == 4 || settings.RunCount == 7 || settings.RunCount == 15 || settings.RunCount == 27 || settings.RunCount == 42 || settings.RunCount == 63 || settings.RunCount == 88 ||
                   settings.RunCount == 99) || settings.IsRated) {
                    if (settings.AutoEmulation) {
                        Emulate_Clicked(this, null);
                    }
                }
                settings.RunCount++;

                // The counter wraps from 100 back to 1, so the prompt schedule repeats. For
                // example, 100 increments to 101 and then becomes 1.
                if (settings.RunCount > 100) {
                    settings.RunCount = 1;
                }

                settings.SaveSettings();
            } catch { }

            isRateDisplayed = false;
        }

        protected override void OnAppearing() {
            base.OnAppearing();

            // Launch 4 is left out here. On that launch auto-emulation is skipped, but no rating
            // prompt is shown.
            if (runCount == 7 || runCount == 15 || runCount == 27 || runCount == 42 || runCount == 63 || runCount == 88 ||
                   runCount == 99) {
                if (!settings.IsRated) {
                    if (!isRateDisplayed) {
                        RateApp();
                    }
                    // This is set even when the prompt was already shown, so it stays true until
                    // the next page is constructed.
                    isRateDisplayed = true;
                }
            }
        }

		public async void RateApp() {
			MessagingCenter.Send<Application>(Application.Current, "HideAds");
			bool result = await DisplayAlert("Please Rate Our App", "Do you enjoy using our app? Please take a moment to rate and/or review it on Google Play. This will help us a lot and we greatly appreciate it!", "Rate now", "Later");
            if (result) {
                Device.OpenUri(new Uri("https://play.google.com/store/apps/details?id=com.midanex.ndeftagemulator"));
                // IsRated is saved only if the user chooses "Rate now"; "Later" leaves the prompt
                // schedule in effect.
                settings.IsRated = true;
                await settings.SaveSettings();
            }
			MessagingCenter.Send<Application>(Application.Current, "ShowAds");
        }

		public Command RateCommand {
			get {
                if (rateCommand == null) {
                    rateCommand = new Command(() => {
                        Device.OpenUri(new Uri("https://play.google.com/store/apps/details?id=com.midanex.ndeftagemulator"));
                    });
                }
                return rateCommand;
			}
        }

        public List<string> EmulationModes {
            get {
                if (emulationModes == null) {
                    emulationModes = new List<string>() { "Emulate as NDEF TEXT", "Emulate as NDEF URL", "Emulate as NDEF Android Application" };
                }

                return emulationModes;
            }
        }

        /// <summary>
        /// 0 - Emulate as NDEF TEXT
        /// 1 - Emulate as NDEF URL
        /// 2 - Emulate as NDEF Android Application
        /// </summary>
        public int EmulationMode {
            get {
                return emulationMode;
            } set {
                // Writing the same value does nothing, which avoids a redundant save and
                // property-change notification when the picker re-applies its selection.
                if (emulationMode != value) {
                    emulationMode = value;
                    OnPropertyChanged("EmulationMode");
                    settings.EmulationMode = value;
                    settings.SaveSettings();

                    // Shows ads again after a picker selection; Picker_Focused hid them.
                    MessagingCenter.Send<Xamarin.Forms.Application>(Xamarin.Forms.Application.Current, "ShowAds");
                }
            }
        }

        void About_Clicked(object sender, EventArgs e) {
            try {
                AboutPage p = new AboutPage();
                Navigation.PushModalAsync(p, true);
            } catch {
            }
        }

        void Settings_Clicked(object sender, EventArgs e) {
            try {
                SettingsPage p = new SettingsPage(this);
                Navigation.PushModalAsync(p, true);
            } catch {
            }
        }

        async void Emulate_Clicked(object sender, EventArgs e) {
            if (string.IsNullOrEmpty(tbTag.Text)) {
				MessagingCenter.Send<Application>(Application.Current, "HideAds");
                await DisplayAlert("Information", "Please type your NDEF tag text first.", "OK");
				MessagingCenter.Send<Application>(Application.Current, "ShowAds");
                return;
            }

            INFCService service = DependencyService.Get<INFCService>();
            // Passes the mode index as listed in EmulationModes: 0 is text, 1 is URL, 2 is Android
            // application.
            service.Start(tbTag.Text, "Emulating...", "Cancel", emulationMode);
        }

        async void History_Clicked(object sender, EventArgs e) {
            if (isProcessing) {
                return;
            }

            try {
				MessagingCenter.Send<Application>(Application.Current, "HideAds");
                isProcessing = true;
                string productId = "historytag";

                // The purchase is attempted only while history is locked. After a successful
                // purchase it is saved, and later clicks go straight to the page.
                if (!settings.IsHistoryEnabled) {
                    PurchaseResult result = await PaymentService.MakePurchase(productId);
                    if (result.Success) {
                        settings.IsHistoryEnabled = true;
                        await settings.SaveSettings();

                        if (result.ShowSuccessMessage) {
                            Device.BeginInvokeOnMainThread(async () => {
                                MessagingCenter.Send<Application>(Application.Current, "HideAds");
                                await Application.Current.MainPage.DisplayAlert("NDEF Tag Emulator", "Thank you for your purchase!", "OK");
                                MessagingCenter.Send<Application>(Application.Current, "ShowAds");
                            });
                        }
                    }
                    else {
                        // A failed or cancelled purchase ends the click here, and the finally
                        // block clears the guard.
                        return;
                    }
                }

                Device.BeginInvokeOnMainThread(async () => {
                    HistoryPage p = new HistoryPage(this);
                    await Navigation.PushModalAsync(new NavigationPage(p), true);
					MessagingCenter.Send<Application>(Application.Current, "ShowAds");
                });
            } finally {
                isProcessing = false;
            }
        }

        public void SetDefaultTagText(string tagText) {
            tbTag.Text = tagText;
        }

        public void SetDefaultTagText(string tagText, int type) {
            tbTag.Text = tagText;
            // Goes through the property setter, so a mode chosen from history is also persisted
            // and bound controls are notified.
            EmulationMode = type;
        }

        void Picker_Focused(object sender, FocusEventArgs e) {
            MessagingCenter.Send<Application>(Application.Current, "HideAds");
        }

        void Picker_Unfocused(object sender, FocusEventArgs e) {
            MessagingCenter.Send<Application>(Application.Current, "ShowAds");
        }
    }
}
