// Stand-in for the Android phone with NFC and Xamarin.Forms' Android platform, which can't be had here.
// It starts the real App and does the phone's part: the main loop, the stored properties, the page on top
// shown as text with its alerts, the user's touches read one command a line, and an NFC reader held to the phone.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using FormsPlugin.Iconize;
using NdefTagEmulator;
using NdefTagEmulator.Controls;
using NdefTagEmulator.Interfaces;
using NdefTagEmulator.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneStandIn
{
    public class Phone : SynchronizationContext, IPlatformServices, ISystemResourcesProvider, IDeserializer
    {
        readonly TextWriter output;
        readonly ConcurrentQueue<Action> mainQueue = new ConcurrentQueue<Action>();
        readonly List<AlertArguments> alerts = new List<AlertArguments>();
        readonly List<object> controls = new List<object>();
        int mainThreadId;
        Page shownPage;

        public Phone(TextWriter output)
        {
            this.output = output;
        }

        public static void Main()
        {
            var phone = new Phone(Console.Out);
            phone.Start();
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                phone.Do(line);
        }

        static string PropertiesPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "properties.json");

        public void Start()
        {
            mainThreadId = Environment.CurrentManagedThreadId;
            // the app's data folder, which the phone makes for an installed app: on this runtime $HOME/Documents
            Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);
            Device.PlatformServices = this;
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(this);
            DependencyService.RegisterSingleton<IDeserializer>(this);
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) => alerts.Add(alert));
            Run(() => new App());
        }

        public void Do(string command)
        {
            output.WriteLine("> " + command);
            Run(() => Act(command.Trim().Split(' ')));
        }

        void Run(Action action)
        {
            SetSynchronizationContext(this);
            mainQueue.Enqueue(action);
            while (mainQueue.TryDequeue(out Action next))
            {
                try
                {
                    next();
                    ShowTopPage();
                }
                catch (Exception e)
                {
                    output.WriteLine("error: " + e.Message);
                }
            }
            PrintScreen();
        }

        void ShowTopPage()
        {
            Page mainPage = Application.Current?.MainPage;
            Page top = mainPage?.Navigation.ModalStack.LastOrDefault() ?? mainPage;
            if (top == shownPage)
                return;
            shownPage?.SendDisappearing();
            shownPage = top;
            top.IsPlatformEnabled = true;
            if (top is NavigationPage navigationPage)
                navigationPage.CurrentPage.IsPlatformEnabled = true;
            top.SendAppearing();
        }

        void Act(string[] words)
        {
            string text = string.Join(" ", words.Skip(2));
            switch (words[0])
            {
                case "tap":
                    object control = Control(string.Join(" ", words.Skip(1)));
                    if (control is Button button)
                        button.SendClicked();
                    else
                        ((IMenuItemController)control).Activate();
                    break;
                case "type":
                    ((InputView)Control(words[1])).Text = text;
                    break;
                case "pick":
                    ((Picker)Control(words[1])).SelectedIndex = int.Parse(words[2]);
                    break;
                case "toggle":
                    if (Control(words[1]) is Switch toggle)
                        toggle.IsToggled = !toggle.IsToggled;
                    else
                        ((CheckBox)Control(words[1])).IsChecked ^= true;
                    break;
                case "row":
                    ((ListView)Control(words[1])).NotifyRowTapped(int.Parse(words[2]), null);
                    break;
                case "answer":
                    AlertArguments alert = alerts.Last();
                    alerts.Remove(alert);
                    alert.SetResult(string.Join(" ", words.Skip(1)) == alert.Accept);
                    break;
                case "back":
                    if (!shownPage.SendBackButtonPressed() && Application.Current.MainPage.Navigation.ModalStack.Count > 0)
                        Application.Current.MainPage.Navigation.PopModalAsync();
                    break;
                case "reader":
                    ReadTag();
                    break;
                default:
                    output.WriteLine("commands: tap N|TEXT, type N TEXT, pick N INDEX, toggle N, row N INDEX, answer BUTTON, back, reader, quit");
                    break;
            }
        }

        object Control(string key)
        {
            return int.TryParse(key, out int number)
                ? controls[number - 1]
                : controls.First(c => (c as Button)?.Text == key || (c as ToolbarItem)?.Text == key);
        }

        /// <summary>
        /// The reader's side of an NFC Forum Type 4 tag read: the NDEF application, the CC file, then the NDEF file.
        /// </summary>
        void ReadTag()
        {
            var tag = (NFCService)DependencyService.Get<INFCService>();
            byte[] Send(params byte[] apdu)
            {
                byte[] response = tag.ProcessCommandApdu(apdu);
                if (response.Length < 2 || response[response.Length - 2] != 0x90 || response[response.Length - 1] != 0x00)
                    throw new IOException("the tag answered " + Convert.ToHexString(response));
                return response.Take(response.Length - 2).ToArray();
            }
            try
            {
                Send(Convert.FromHexString("00A4040007D276000085010100"));
                Send(Convert.FromHexString("00A4000C02E103"));
                byte[] capabilities = Send(Convert.FromHexString("00B000000F"));
                Send(0x00, 0xA4, 0x00, 0x0C, 0x02, capabilities[9], capabilities[10]);
                byte[] length = Send(Convert.FromHexString("00B0000002"));
                int size = length[0] << 8 | length[1];
                var message = new List<byte>();
                while (message.Count < size)
                {
                    int offset = 2 + message.Count;
                    int chunk = Math.Min(capabilities[3] << 8 | capabilities[4], size - message.Count);
                    byte[] data = Send(0x00, 0xB0, (byte)(offset >> 8), (byte)offset, (byte)chunk);
                    if (data.Length == 0)
                        throw new IOException("the tag gave no data at " + offset);
                    message.AddRange(data);
                }
                output.WriteLine("NDEF " + Convert.ToHexString(message.ToArray()));
            }
            catch (IOException e)
            {
                output.WriteLine("reader: " + e.Message);
            }
        }

        void PrintScreen()
        {
            controls.Clear();
            if (shownPage == null)
                return;
            Page page = (shownPage as NavigationPage)?.CurrentPage ?? shownPage;
            output.WriteLine("=== " + page.Title + " ===");
            foreach (ToolbarItem item in page.ToolbarItems)
                output.WriteLine(Number(item) + item.Text);
            Print(page, "");
            foreach (AlertArguments alert in alerts)
                output.WriteLine($"!!! {alert.Title}: {alert.Message} [{alert.Accept}] [{alert.Cancel}]".Replace(" []", ""));
        }

        string Number(object control)
        {
            controls.Add(control);
            return "[" + controls.Count + "] ";
        }

        void Print(Element element, string indent)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            switch (element)
            {
                case Label label:
                    output.WriteLine(indent + label.Text);
                    break;
                case Button button:
                    output.WriteLine(indent + Number(button) + button.Text);
                    break;
                case IconImage icon:
                    output.WriteLine(indent + "icon " + icon.Icon);
                    break;
                case InputView input:
                    output.WriteLine(indent + Number(input) + (string.IsNullOrEmpty(input.Text) ? "(" + input.Placeholder + ")" : input.Text));
                    break;
                case Picker picker:
                    output.WriteLine(indent + Number(picker) + string.Join(" | ", picker.Items.Select((item, i) => i == picker.SelectedIndex ? "*" + item : item)));
                    break;
                case Switch toggle:
                    output.WriteLine(indent + Number(toggle) + (toggle.IsToggled ? "on" : "off"));
                    break;
                case CheckBox checkBox:
                    output.WriteLine(indent + Number(checkBox) + (checkBox.IsChecked ? "[x]" : "[ ]"));
                    break;
                case AdMobView ad:
                    if (!ad.IsAdFree)
                        output.WriteLine(indent + "[ad banner]");
                    break;
                case ListView list:
                    output.WriteLine(indent + Number(list) + "list");
                    int row = 0;
                    foreach (ViewCell cell in list.TemplatedItems)
                    {
                        output.WriteLine(indent + "  row " + row++);
                        Print(cell.View, indent + "    ");
                    }
                    break;
                default:
                    foreach (Element child in ((IElementController)element).LogicalChildren)
                        Print(child, indent);
                    break;
            }
        }

        public override void Post(SendOrPostCallback callback, object state) => mainQueue.Enqueue(() => callback(state));

        public override void Send(SendOrPostCallback callback, object state) => callback(state);

        public bool IsInvokeRequired => Environment.CurrentManagedThreadId != mainThreadId;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light here, whereas Android reports the system's current theme.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        /// <summary>
        /// Post and BeginInvokeOnMainThread only queue the work, which runs when Run next drains
        /// the queue after a command, not on a running main looper as on Android.
        /// </summary>
        public void BeginInvokeOnMainThread(Action action) => mainQueue.Enqueue(action);

        /// <summary>
        /// Prints the URI instead of opening it with an Android activity.
        /// </summary>
        public void OpenUriAction(Uri uri) => output.WriteLine("open " + uri);

        public System.Reflection.Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        /// <summary>
        /// Every named size is 14 here; Android returns a size that depends on the NamedSize and
        /// the element type.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// Returns an empty SizeRequest without measuring, where Android measures the native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();

        public void QuitApplication()
        {
        }

        public Ticker CreateTicker() => throw new NotSupportedException();

        public string GetHash(string input) => throw new NotSupportedException();

        public string GetMD5Hash(string input) => throw new NotSupportedException();

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();

        public IResourceDictionary GetSystemResources() => new ResourceDictionary();

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            if (!File.Exists(PropertiesPath))
                return Task.FromResult<IDictionary<string, object>>(null);
            var values = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(PropertiesPath));
            return Task.FromResult<IDictionary<string, object>>(values.ToDictionary(p => p.Key, p =>
                p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString()
                : p.Value.ValueKind == JsonValueKind.Number ? p.Value.GetInt32()
                : (object)p.Value.GetBoolean()));
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            File.WriteAllText(PropertiesPath, JsonSerializer.Serialize(properties, new JsonSerializerOptions { WriteIndented = true }));
            return Task.CompletedTask;
        }
    }
}
