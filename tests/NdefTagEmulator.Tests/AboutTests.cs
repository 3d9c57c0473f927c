using Xunit;

namespace NdefTagEmulator.Tests
{
    public class AboutTests
    {
        [Fact]
        public void AboutLinksOpenTheirPagesAndAdFreeIsNotSold()
        {
            PhoneRun.NewDataFolder();
            var phone = new PhoneRun();
            phone.Do("tap About");

            Assert.Contains("open https://vendor.example/\n", phone.Do("tap Website"));
            Assert.Contains("open https://vendor.example/privacy-policy-nfc-ndef-tag-emulator/\n", phone.Do("tap Privacy policy"));
            Assert.Contains("open https://play.google.com/store/apps/details?id=com.midanex.IngredientsScanner\n", phone.Do("tap Ingredients Scanner"));
            Assert.Contains("!!! NDEF Tag Emulator: Unable to process payment. Please try again. [OK]", phone.Do("tap Ad-free"));
            Assert.Contains("=== NDEF Tag Emulator ===", phone.Do("answer OK", "back"));
            // The failed purchase must leave no IsAdFree entry in the stored properties.
            Assert.DoesNotContain("IsAdFree", PhoneRun.Properties);
        }

        [Fact]
        public void AppsPageOpensAnAppsStorePageAndCancelCloses()
        {
            PhoneRun.NewDataFolder();
            var phone = new PhoneRun();

            Assert.Contains("Try our other free apps", phone.Do("tap About", "tap More apps"));
            // "row 1 2" taps row index 2 of the list numbered 1 on the printed screen.
            Assert.Contains("open https://play.google.com/store/apps/details?id=com.midanex.mobilelpr\n", phone.Do("row 1 2"));
            Assert.Contains("!!! NDEF Tag Emulator: Unable to process payment. Please try again. [OK]", phone.Do("tap Ad-free"));
            Assert.Contains("=== About ===", phone.Do("answer OK", "tap Cancel"));
        }

        [Fact]
        public void AdBannersHideWhileADialogShows()
        {
            PhoneRun.NewDataFolder(PhoneRun.DoorTag);
            var phone = new PhoneRun();

            Assert.DoesNotContain("[ad banner]", phone.Do("tap Emulate"));
            // Answering Cancel dismisses the emulation alert; NFCService then sends ShowAds and
            // the banner returns.
            Assert.Contains("[ad banner]", phone.Do("answer Cancel"));
            Assert.DoesNotContain("[ad banner]", phone.Do("tap Settings", "tap fa-trash"));
            Assert.Contains("[ad banner]", phone.Do("answer No"));
        }

        [Fact]
        public void AnAdFreeAppShowsNoBanner()
        {
            PhoneRun.NewDataFolder("\"IsAdFree\": true");
            var phone = new PhoneRun();

            // Checks the first screen before any command: AdMobView reads IsAdFree when it is
            // built, so the stored value applies from the start.
            Assert.DoesNotContain("[ad banner]", phone.Screen);
            Assert.DoesNotContain("[ad banner]", phone.Do("tap Emulate", "answer OK", "tap About"));
        }
    }
}
