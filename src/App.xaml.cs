/*
 * Starts the app: it starts App Center analytics and crash reporting, sets up OneSignal push,
 * registers shared services and shows the main page.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Com.OneSignal;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter;
using NdefTagEmulator.Interfaces;
using NdefTagEmulator.Services;

namespace NdefTagEmulator
{
    public partial class App : Application
    {       
        public App()
        {
            InitializeComponent();

            AppCenter.Start("YOUR_APPCENTER_APP_SECRET", typeof(Analytics), typeof(Crashes));

            // Turns off the automatic permission prompt and in-app opening of launch URLs, and
            // shows pushes that arrive while the app is open as normal notifications.
            OneSignal.Current.StartInit("YOUR_ONESIGNAL_APP_ID")
                .Settings(new Dictionary<string, bool>
                {
                    { "kOSSettingsKeyAutoPrompt", false },
                    { "kOSSettingsKeyInAppLaunchURL", false },
                })
                .InFocusDisplaying(Com.OneSignal.Abstractions.OSInFocusDisplayOption.Notification)
                .EndInit();

            // The services are registered before MainPage is built, so they can already be
            // resolved while it is constructed.
            DependencyService.RegisterSingleton(new Settings());
            DependencyService.RegisterSingleton(new TagDatabaseService());
            DependencyService.RegisterSingleton<INFCService>(new NFCService());

            MainPage = new MainPage();
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
