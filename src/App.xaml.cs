using System.Collections.Generic;
using Xamarin.Forms;
using Com.OneSignal;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter;

namespace NdefTagEmulator
{
    public partial class App : Application
    {       
        public App()
        {
            InitializeComponent();

            AppCenter.Start("YOUR_APPCENTER_APP_SECRET", typeof(Analytics), typeof(Crashes));

            OneSignal.Current.StartInit("YOUR_ONESIGNAL_APP_ID")
                .Settings(new Dictionary<string, bool>
                {
                    { "kOSSettingsKeyAutoPrompt", false },
                    { "kOSSettingsKeyInAppLaunchURL", false },
                })
                .InFocusDisplaying(Com.OneSignal.Abstractions.OSInFocusDisplayOption.Notification)
                .EndInit();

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
