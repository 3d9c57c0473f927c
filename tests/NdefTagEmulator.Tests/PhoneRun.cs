using System;
using System.IO;
using PhoneStandIn;
using Xunit;

// Forms keeps global state (Application.Current, DependencyService, MessagingCenter): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NdefTagEmulator.Tests
{
    /// <summary>
    /// The app started on the phone stand-in, as `dotnet run --project stubs/Phone` starts it.
    /// </summary>
    public class PhoneRun
    {
        readonly StringWriter output = new StringWriter();
        readonly Phone phone;

        public PhoneRun()
        {
            phone = new Phone(output);
            phone.Start();
            Screen = output.ToString();
        }

        /// <summary>
        /// What the phone printed for the last command: its own lines, then the screen
        /// </summary>
        public string Screen { get; private set; }

        public static string DataFolder => Path.Combine(Environment.GetEnvironmentVariable("HOME"), "Documents");

        /// <summary>
        /// A saved tag "Door" with the data "open sesame", the default one, as stored properties
        /// </summary>
        public const string DoorTag = "\"Tags\": \"a|\", \"TagIda\": \"a\", \"TagNamea\": \"Door\", \"TagDataa\": \"open sesame\", \"TagDefaulta\": true";

        public static string Properties => File.ReadAllText(Path.Combine(DataFolder, "properties.json"));

        /// <summary>
        /// A fresh data folder for the next start, holding these stored properties (JSON members, as the phone keeps them)
        /// </summary>
        public static void NewDataFolder(string properties = "")
        {
            Environment.SetEnvironmentVariable("HOME", Path.Combine(Path.GetTempPath(), "ndef-tests", Guid.NewGuid().ToString()));
            Directory.CreateDirectory(DataFolder);
            File.WriteAllText(Path.Combine(DataFolder, "properties.json"), "{" + properties + "}");
        }

        public string Do(params string[] commands)
        {
            foreach (string command in commands)
            {
                int start = output.GetStringBuilder().Length;
                phone.Do(command);
                Screen = output.ToString().Substring(start);
            }
            return Screen;
        }
    }
}
