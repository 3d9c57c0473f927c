using System.IO;
using Xunit;

namespace NdefTagEmulator.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsTheDefaultTagAndCountsTheRun()
        {
            PhoneRun.NewDataFolder("{\"Tags\": \"a|\", \"TagIdA\": \"a\", \"TagNamea\": \"Door\", \"TagDataa\": \"open sesame\", \"TagDefaulta\": true, \"TagIda\": \"a\"}");

            string screen = new PhoneRun().Screen;

            Assert.Contains("=== NDEF Tag Emulator ===", screen);
            Assert.Contains("open sesame", screen);
            Assert.Contains("\"RunCount\": 2", File.ReadAllText(Path.Combine(PhoneRun.DataFolder, "properties.json")));
            new PhoneRun();
            Assert.Contains("\"RunCount\": 3", File.ReadAllText(Path.Combine(PhoneRun.DataFolder, "properties.json")));
        }
    }
}
