/*
 * Lets the user manage a list of tags loaded from a Settings object, choose one as the default,
 * switch auto emulation on or off, and store the result. Adding and editing open an AddPage modal
 * that is given this page, and new tags come back through AddTag. Deleting asks for confirmation
 * first. Around each alert the page sends HideAds and then ShowAds through MessagingCenter, and
 * its own subscriptions show or hide adMobView in response. Saving writes the tags and the
 * auto-emulation flag, and then passes the default tag's Data to the main page if one was
 * supplied.
 */
using NdefTagEmulator.Models;
using NdefTagEmulator.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NdefTagEmulator
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        private ObservableCollection<TagModel> tags;
        private TagModel selectedTag;
        private Settings settings;
        private Command editCommand;
        private Command deleteCommand;
        private MainPage mainPage;

        /// <summary>
        /// This constructor never sets AutoEmulation, so it stays false. It also leaves mainPage
        /// null, so Save skips updating the main page.
        /// </summary>
        public SettingsPage()
        {
            InitializeComponent();

            settings = new Settings();
            tags = new ObservableCollection<TagModel>(settings.GetTags());
            // The field is set directly rather than through the SelectedTag setter, so the loaded
            // IsDefault flags are not rewritten. It is null when no tag is marked default.
            selectedTag = tags.FirstOrDefault(t => t.IsDefault);
            BindingContext = this;

            MessagingCenter.Subscribe<Xamarin.Forms.Application>(Xamarin.Forms.Application.Current, "HideAds", (a) => {
                adMobView.IsVisible = false;
            });

            MessagingCenter.Subscribe<Xamarin.Forms.Application>(Xamarin.Forms.Application.Current, "ShowAds", (a) => {
                adMobView.IsVisible = true;
            });
        }

        public SettingsPage(MainPage mainPage)
        {
            InitializeComponent();

            settings = new Settings();
            tags = new ObservableCollection<TagModel>(settings.GetTags());
            selectedTag = tags.FirstOrDefault(t => t.IsDefault);
            // AutoEmulation does not raise change notifications, so it must be set before
            // BindingContext for the first binding to show the stored value.
            AutoEmulation = settings.AutoEmulation;
            BindingContext = this;
            this.mainPage = mainPage;

            MessagingCenter.Subscribe<Xamarin.Forms.Application>(Xamarin.Forms.Application.Current, "HideAds", (a) => {
                adMobView.IsVisible = false;
            });

            MessagingCenter.Subscribe<Xamarin.Forms.Application>(Xamarin.Forms.Application.Current, "ShowAds", (a) => {
                adMobView.IsVisible = true;
            });
        }

        public ObservableCollection<TagModel> Tags => tags;

        public TagModel SelectedTag
        {
            get => selectedTag;
            // The setter clears IsDefault on every listed tag and then sets it on the chosen one.
            // For example, with A as default, selecting B leaves A false and B true. A null value
            // leaves the existing flags unchanged.
            set {
                selectedTag = value;
                if (selectedTag != null)
                {
                    foreach (var item in tags)
                    {
                        item.IsDefault = false;
                    }

                    selectedTag.IsDefault = true;
                }
            }
        }

        public bool AutoEmulation { get; set; }

        void Add_Clicked(object sender, EventArgs e)
        {
            AddPage addPage = new AddPage(new TagModel(), this);
            Navigation.PushModalAsync(addPage);
        }

        async void Save_Clicked(object sender, EventArgs e)
        {
            // When auto emulation is on but no tag is default, nothing is saved and the page stays
            // open after the alert.
            if (!Tags.Any(t => t.IsDefault) && AutoEmulation)
            {
                MessagingCenter.Send(Xamarin.Forms.Application.Current, "HideAds");
                await DisplayAlert("Information", "You should have at least one default tag in order to activate auto emulation start.", "OK");
                MessagingCenter.Send(Xamarin.Forms.Application.Current, "ShowAds");
            }
            else
            {
                settings.SaveTags(Tags.ToList());
                settings.AutoEmulation = AutoEmulation;
                await settings.SaveSettings();
                // This check ensures FirstOrDefault finds a tag, so reading its Data cannot hit a
                // null.
                if (Tags.Any(t => t.IsDefault))
                {
                    mainPage?.SetDefaultTagText(Tags.FirstOrDefault(t => t.IsDefault).Data);
                }
                await Navigation.PopModalAsync(true);
            }
        }

        void Cancel_Clicked(object sender, EventArgs e)
        {
            Navigation.PopModalAsync(true);
        }

        public Command EditCommand {
            get {
                // The command is created on first access and then reused. Its parameter is
                // expected to be the TagModel of the bound list item.
                if (editCommand == null) editCommand = new Command((param) =>
                {
                    AddPage addPage = new AddPage(param as TagModel, this);
                    Navigation.PushModalAsync(addPage);
                });
                return editCommand;
            }
        }

        public Command DeleteCommand
        {
            get
            {
                if (deleteCommand == null) deleteCommand = new Command(async (param) =>
                {
                    MessagingCenter.Send(Xamarin.Forms.Application.Current, "HideAds");
                    // Removing the tag from the ObservableCollection updates the bound list. The
                    // removal reaches settings only when Save calls SaveTags.
                    if (await DisplayAlert("Warning", "Are you sure you want to delete this tag?", "Yes", "No"))
                    {
                        var nfcTag = param as TagModel;
                        Tags.Remove(nfcTag);
                    }
                    MessagingCenter.Send(Xamarin.Forms.Application.Current, "ShowAds");
                });
                return deleteCommand;
            }
        }

        /// <summary>
        /// AddPage calls this method with newly created tags. As with deletions, the new tag is
        /// stored only when Save runs.
        /// </summary>
        public void AddTag(TagModel tagModel) {
            Tags.Add(tagModel);
        }
    }
}
