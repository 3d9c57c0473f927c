/*
 * Drive the history screen, which is offered only when the stored IsHistoryEnabled property is
 * set, with export also needing IsExportEnabled. Each test reads the printed screen, its dialogs
 * and the written tags.csv. Fields are addressed by the bracketed numbers the screen prints.
 */
using System.IO;
using Xunit;

namespace NdefTagEmulator.Tests
{
    public class HistoryTests
    {
        static PhoneRun EmulateTwoTags(string properties)
        {
            PhoneRun.NewDataFolder(properties);
            var phone = new PhoneRun();
            phone.Do("type 5 first", "tap Emulate", "answer Cancel", "pick 4 1", "type 5 https://a.example", "tap Emulate", "answer Cancel");
            return phone;
        }

        [Fact]
        public void HistoryIsAPaidItemThatTheStoreDoesNotSell()
        {
            PhoneRun.NewDataFolder();
            var phone = new PhoneRun();

            // Without IsHistoryEnabled, History ends in a payment failure dialog and nothing is
            // stored.
            Assert.Contains("!!! NDEF Tag Emulator: Unable to process payment. Please try again. [OK]", phone.Do("tap History"));
            Assert.Contains("=== NDEF Tag Emulator ===", phone.Do("answer OK"));
            Assert.DoesNotContain("IsHistoryEnabled", PhoneRun.Properties);
        }

        [Fact]
        public void HistoryListsNewestFirstSearchesAndLoadsATagWithItsMode()
        {
            var phone = EmulateTwoTags("\"IsHistoryEnabled\": true");

            // Newest first, so the URL emulated second is row 0. Text typed into field 4 filters
            // the list, and typing nothing clears the filter.
            Assert.Matches("  row 0\n    https://a.example\n.*\n  row 1\n    first\n", phone.Do("tap History"));
            Assert.DoesNotContain("first", phone.Do("type 4 example"));
            phone.Do("type 4");
            Assert.Contains("!!! History: Do you want to load this tag? [OK] [Cancel]", phone.Do("row 5 1"));

            string screen = phone.Do("answer OK");
            // Loading restores the entry's own mode, text, although URL was picked last.
            Assert.Contains("[4] *Emulate as NDEF TEXT", screen);
            Assert.Contains("[5] first", screen);
        }

        [Fact]
        public void EditModeSelectsAndDeletesAfterConfirmation()
        {
            var phone = EmulateTwoTags("\"IsHistoryEnabled\": true");
            phone.Do("tap History", "tap Edit");

            // Select All checks both rows' boxes 6 and 7. Unchecking 6 leaves only "first"
            // selected.
            Assert.Matches("  row 0\n    \\[6\\] \\[x\\]\n.*\n.*\n  row 1\n    \\[7\\] \\[x\\]\n", phone.Do("tap Select All"));
            Assert.Contains("!!! Delete: Are you sure you want to delete selected items? [OK] [Cancel]", phone.Do("toggle 6", "tap Delete"));
            Assert.Contains("first", phone.Do("answer Cancel"));
            // OK deletes only the selected entry.
            Assert.DoesNotContain("first", phone.Do("tap Delete", "answer OK"));
            Assert.Contains("=== NDEF Tag Emulator ===", phone.Do("tap Close"));
            // After closing and reopening, only the URL is listed, so the deletion was stored.
            Assert.Matches("  row 0\n    https://a.example\n.*\n\\[ad banner\\]", phone.Do("tap History"));
        }

        [Fact]
        public void ExportWritesTheListedHistoryAsCsv()
        {
            var phone = EmulateTwoTags("\"IsHistoryEnabled\": true, \"IsExportEnabled\": true");
            string path = Path.Combine(PhoneRun.DataFolder, "tags.csv");

            Assert.Contains("!!! Export: History is saved to: " + path + ". [OK]", phone.Do("tap History", "tap Export"));
            // There is one line per listed entry, newest first: the data, then a second column
            // without commas.
            Assert.Matches("^https://a.example,[^,\n]+\nfirst,[^,\n]+\n$", File.ReadAllText(path));
            // With the list filtered to "first", export writes only that row and replaces the
            // earlier file.
            phone.Do("answer OK", "type 4 first", "tap Export");
            Assert.Matches("^first,[^,\n]+\n$", File.ReadAllText(path));

            phone.Do("answer OK", "tap Close", "type 5 Hello, \"world\"", "tap Emulate", "answer Cancel", "tap History", "type 4 world", "tap Export");
            // Data holding a comma and quotes becomes one quoted field with each inner quote
            // doubled.
            Assert.Matches("^\"Hello, \"\"world\"\"\",[^,\n]+\n$", File.ReadAllText(path));
        }

        [Fact]
        public void ExportIsAPaidItemAndSaysWhenTheFileCannotBeWritten()
        {
            var phone = EmulateTwoTags("\"IsHistoryEnabled\": true");
            Assert.Contains("!!! NDEF Tag Emulator: Unable to process payment. Please try again. [OK]", phone.Do("tap History", "tap Export"));

            phone = EmulateTwoTags("\"IsHistoryEnabled\": true, \"IsExportEnabled\": true");
            // A directory at the file's path makes the write fail, shown as an error dialog.
            Directory.CreateDirectory(Path.Combine(PhoneRun.DataFolder, "tags.csv"));
            Assert.Contains("!!! Error: Export failed. [OK]", phone.Do("tap History", "tap Export"));
        }
    }
}
