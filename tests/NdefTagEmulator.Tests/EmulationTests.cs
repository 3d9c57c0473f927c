using NdefTagEmulator.Interfaces;
using NdefTagEmulator.Services;
using Xamarin.Forms;
using Xunit;

namespace NdefTagEmulator.Tests
{
    public class EmulationTests
    {
        /// <summary>
        /// Mode 1 gives payload length 12 for the 17-character URL plus its prefix byte, with type
        /// 55. Mode 2 uses TNF 4, so the header is D4, followed by type length 0F for
        /// "android.com:pkg" and payload length 05 for "com.a".
        /// </summary>
        [Theory]
        [InlineData(0, "hi", "NDEF D101055402656E6869")]
        [InlineData(1, "https://a.example", "NDEF D10112550068747470733A2F2F612E6578616D706C65")]
        [InlineData(2, "com.a", "NDEF D40F05616E64726F69642E636F6D3A706B67636F6D2E61")]
        public void EmulateGivesTheReaderTheRecordOfTheModeUntilCancelAndKeepsItInHistory(int mode, string text, string ndef)
        {
            PhoneRun.NewDataFolder("\"IsHistoryEnabled\": true");
            var phone = new PhoneRun();
            // "pick 4" and "type 5" refer to the controls numbered 4 and 5 on the main page's
            // printed screen.
            phone.Do("pick 4 " + mode, "type 5 " + text);

            Assert.Contains("!!! Emulating...: " + text + " [Cancel]", phone.Do("tap Emulate"));
            Assert.Contains(ndef + "\n", phone.Do("reader"));
            // After Cancel the NDEF file is cleared, so the reader's first select gets NotFound.
            Assert.Contains("reader: the tag answered 6A82", phone.Do("answer Cancel", "reader"));
            Assert.Contains("  row 0\n    " + text + "\n", phone.Do("tap History"));
        }

        [Fact]
        public void EmulateWithoutTextAsksForIt()
        {
            PhoneRun.NewDataFolder();

            string screen = new PhoneRun().Do("tap Emulate");

            Assert.Contains("!!! Information: Please type your NDEF tag text first. [OK]", screen);
            // The reader then gets 6A82, showing that no tag was emulated.
            Assert.Contains("reader: the tag answered 6A82", new PhoneRun().Do("reader"));
        }

        [Fact]
        public void APayloadOf256BytesOrMoreTakesALongRecordReadInParts()
        {
            PhoneRun.NewDataFolder();
            // 253 characters plus the three-byte text prefix make a 256-byte payload, the smallest
            // without the SR flag: header C1 and length 00000100. The 263-byte message exceeds the
            // 255-byte read limit, so the reader takes 255 bytes and then 8.
            string text = new string('x', 253);

            string screen = new PhoneRun().Do("type 5 " + text, "tap Emulate", "reader");

            Assert.Contains("NDEF C101000001005402656E" + string.Concat(System.Linq.Enumerable.Repeat("78", 253)) + "\n", screen);
        }

        [Fact]
        public void TheTagAnswersOnlyTheNdefApplicationAndItsSelectedFiles()
        {
            PhoneRun.NewDataFolder();
            new PhoneRun().Do("type 5 hi", "tap Emulate");
            var tag = (NFCService)DependencyService.Get<INFCService>();

            // Before the application is selected, a read and a file select are both refused.
            Assert.Equal(new byte[] { 0x6A, 0x82 }, tag.ProcessCommandApdu(new byte[] { 0x00, 0xB0, 0x00, 0x00, 0x02 }));
            Assert.Equal(new byte[] { 0x6A, 0x82 }, tag.ProcessCommandApdu(new byte[] { 0x00, 0xA4, 0x00, 0x0C, 0x02, 0xE1, 0x04 }));
            Assert.Equal(new byte[] { 0x90, 0x00 }, tag.ProcessCommandApdu(new byte[] { 0x00, 0xA4, 0x04, 0x00, 0x07, 0xD2, 0x76, 0x00, 0x00, 0x85, 0x01, 0x01, 0x00 }));
            // After selection, an unknown file ID and UPDATE BINARY (D6) are still refused.
            Assert.Equal(new byte[] { 0x6A, 0x82 }, tag.ProcessCommandApdu(new byte[] { 0x00, 0xA4, 0x00, 0x0C, 0x02, 0xE1, 0x05 }));
            Assert.Equal(new byte[] { 0x6A, 0x82 }, tag.ProcessCommandApdu(new byte[] { 0x00, 0xD6, 0x00, 0x00, 0x01, 0x00 }));
        }
    }
}
