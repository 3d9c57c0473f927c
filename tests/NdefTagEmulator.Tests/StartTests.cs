/*
 * Check what a start does with the stored properties. It shows the default tag's data, counts runs
 * and keeps the emulation mode, starts emulating at once when AutoEmulation is set, and shows the
 * rate prompt on the seventh run. Emulated data is read back with the reader command.
 */
using Xunit;

namespace NdefTagEmulator.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsTheDefaultTagAndCountsTheRun()
        {
            PhoneRun.NewDataFolder(PhoneRun.DoorTag);

            string screen = new PhoneRun().Screen;

            Assert.Contains("=== NDEF Tag Emulator ===", screen);
            Assert.Contains("[5] open sesame", screen);
            Assert.DoesNotContain("!!!", screen);
            // A first start with no stored count writes 2, and each later start adds one.
            Assert.Contains("\"RunCount\": 2", PhoneRun.Properties);
            new PhoneRun();
            Assert.Contains("\"RunCount\": 3", PhoneRun.Properties);
        }

        [Fact]
        public void EmulationModeIsKeptForTheNextStartAndEmulation()
        {
            PhoneRun.NewDataFolder();
            // Picking mode 1 in field 4 is stored. The next start shows URL selected and emulates
            // in it.
            new PhoneRun().Do("pick 4 1");

            var phone = new PhoneRun();
            Assert.Contains("[4] Emulate as NDEF TEXT | *Emulate as NDEF URL", phone.Screen);
            Assert.Contains("NDEF D1010A5500612E6578616D706C65", phone.Do("type 5 a.example", "tap Emulate", "reader"));
        }

        [Fact]
        public void AutoEmulationAtStartEmulatesTheDefaultTag()
        {
            PhoneRun.NewDataFolder(PhoneRun.DoorTag + ", \"AutoEmulation\": true");

            var phone = new PhoneRun();

            // Emulation of the default tag begins at start without tapping Emulate.
            Assert.Contains("!!! Emulating...: open sesame [Cancel]", phone.Screen);
            Assert.Contains("NDEF D1010E5402656E6F70656E20736573616D65", phone.Do("reader"));
        }

        [Theory]
        [InlineData(false, "!!! Please Rate Our App")]
        [InlineData(true, "!!! Emulating...")]
        public void OnARatePromptRunAutoEmulationWaitsUntilRated(bool isRated, string dialog)
        {
            PhoneRun.NewDataFolder(PhoneRun.DoorTag + ", \"AutoEmulation\": true, \"RunCount\": 7, \"IsRated\": " + (isRated ? "true" : "false"));

            string screen = new PhoneRun().Screen;

            Assert.Contains(dialog, screen);
            // Exactly one dialog shows. An unrated run shows only the rate prompt and holds auto
            // emulation back, while a rated run goes straight to emulating.
            Assert.Equal(2, screen.Split("!!!").Length);
        }

        [Fact]
        public void RatePromptOnTheSeventhRunOpensTheStoreAndIsRemembered()
        {
            PhoneRun.NewDataFolder();
            // Counting from a fresh folder, starts one to six show no prompt.
            for (int run = 1; run < 7; run++)
                Assert.DoesNotContain("Please Rate Our App", new PhoneRun().Screen);

            var phone = new PhoneRun();
            Assert.Contains("!!! Please Rate Our App", phone.Screen);
            Assert.Contains("open https://play.google.com/store/apps/details?id=com.midanex.ndeftagemulator", phone.Do("answer Rate now"));
            // Answering Rate now prints the store page it opens and stores IsRated, so later
            // prompt runs emulate instead.
            Assert.Contains("\"IsRated\": true", PhoneRun.Properties);
        }
    }
}
