/*
 * Drive the settings page and its add/edit page, checking which tag is the default, what Save
 * writes to the stored properties, and when Save or Delete stops to ask. Each test starts from a
 * fresh data folder, some holding the two tags in TwoTags.
 */
using Xunit;

namespace NdefTagEmulator.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// "Tags" lists the ids, each followed by "|". Each tag's name, data and default flag are
        /// keys suffixed by its id, and Door is the default.
        /// </summary>
        const string TwoTags = "\"Tags\": \"a|b|\", \"TagIda\": \"a\", \"TagNamea\": \"Door\", \"TagDataa\": \"open sesame\", \"TagDefaulta\": true, " +
            "\"TagIdb\": \"b\", \"TagNameb\": \"Web\", \"TagDatab\": \"https://a.example\", \"TagDefaultb\": false";

        [Fact]
        public void ATappedRowBecomesTheDefaultTagAndSaveShowsItsData()
        {
            PhoneRun.NewDataFolder(TwoTags + ", \"EmulationMode\": 1, \"IsHistoryEnabled\": true");
            var phone = new PhoneRun();
            Assert.Contains("  row 0\n    icon fa-check\n    Door\n", phone.Do("tap Settings"));

            // Tapping row 1 moves the check icon from Door to Web.
            string screen = phone.Do("row 1 1");
            Assert.Contains("  row 0\n    Door\n", screen);
            Assert.Contains("  row 1\n    icon fa-check\n    Web\n", screen);
            // Save returns to the main screen with the new default's data in field 5. It keeps the
            // stored properties it did not change.
            Assert.Contains("[5] https://a.example", phone.Do("toggle 6", "tap Save"));
            Assert.Contains("\"AutoEmulation\": true", PhoneRun.Properties);
            Assert.Contains("\"EmulationMode\": 1", PhoneRun.Properties);
            Assert.Contains("\"IsHistoryEnabled\": true", PhoneRun.Properties);
            // A new start shows Web's data, so the default was stored.
            Assert.Contains("[5] https://a.example", new PhoneRun().Screen);
        }

        [Fact]
        public void DeleteAsksAndCancelKeepsTheSavedTags()
        {
            PhoneRun.NewDataFolder(TwoTags);
            var phone = new PhoneRun();
            phone.Do("tap Settings");

            Assert.Contains("!!! Warning: Are you sure you want to delete this tag? [Yes] [No]", phone.Do("tap 3"));
            Assert.Contains("  row 1\n    Web\n", phone.Do("answer No"));
            // Yes removes Door from the list. Cancel then drops that deletion, so reopening
            // Settings lists Door again as the default.
            Assert.DoesNotContain("Door", phone.Do("tap 3", "answer Yes"));
            phone.Do("tap Cancel");
            Assert.Contains("  row 0\n    icon fa-check\n    Door\n", phone.Do("tap Settings"));
        }

        [Fact]
        public void SaveRefusesAutoEmulationWithoutADefaultTag()
        {
            PhoneRun.NewDataFolder();
            var phone = new PhoneRun();

            // With no tags stored, switching on auto emulation and saving is refused and nothing
            // is written.
            string screen = phone.Do("tap Settings", "toggle 2", "tap Save");

            Assert.Contains("!!! Information: You should have at least one default tag in order to activate auto emulation start. [OK]", screen);
            Assert.DoesNotContain("AutoEmulation", PhoneRun.Properties);
        }

        [Fact]
        public void AddPageSavesANewTagWithAnIdAndEditChangesIt()
        {
            PhoneRun.NewDataFolder();
            var phone = new PhoneRun();
            phone.Do("tap Settings", "tap Add tag");

            // Save checks the name first, then the data, with one dialog each.
            Assert.Contains("!!! Information: Please enter tag name. [OK]", phone.Do("tap Save"));
            Assert.Contains("!!! Information: Please enter tag data. [OK]", phone.Do("answer OK", "type 1 Door", "tap Save"));
            // A tag added to an empty list becomes the default.
            Assert.Contains("  row 0\n    icon fa-check\n    Door\n", phone.Do("answer OK", "type 2 open sesame", "tap Save"));
            // The new id is 36 characters, used both in the key and as its value.
            Assert.Matches("\"TagId(.{36})\": \"\\1\"", PhoneRun.Properties);

            phone.Do("tap fa-edit", "type 1 Gate", "tap Save");
            // The edit renamed the same tag rather than adding one. Opening Add tag and cancelling
            // leaves the list unchanged.
            Assert.Contains("  row 0\n    icon fa-check\n    Gate\n", phone.Do("tap Add tag", "tap Cancel"));
        }
    }
}
