/*
 * Edits a tag through a detached copy, so that nothing reaches the caller's tag until the user
 * saves. The second constructor copies the passed tag into editTagModel and binds the form to that
 * copy. Save_Clicked checks the name and data, gives a new tag an id and adds it to the settings
 * page's list, keeps at most one tag marked default, copies the values back, saves the whole list
 * and closes the modal page. Both constructors subscribe to the HideAds and ShowAds messages,
 * which Save_Clicked sends around its alerts.
 */
using NdefTagEmulator.Controls;
using NdefTagEmulator.Models;
using NdefTagEmulator.Services;
using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NdefTagEmulator
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddPage : ContentPage
    {
        /// <summary>
        /// The tag handed in by the caller; it only receives the edited values once they pass
        /// validation in Save_Clicked.
        /// </summary>
        TagModel tagModel;
        /// <summary>
        /// Working copy bound to the form, so a cancel leaves the original tag unchanged.
        /// </summary>
        TagModel editTagModel;
        SettingsPage settingsPage;

        public AddPage()
        {
            InitializeComponent();
            BindingContext = this;

            MessagingCenter.Subscribe<Application>(Application.Current, "HideAds", (a) =>
            {
                adMobView.IsVisible = false;
            });

            MessagingCenter.Subscribe<Application>(Application.Current, "ShowAds", (a) =>
            {
                adMobView.IsVisible = true;
            });
        }

        public AddPage(TagModel tagModel, SettingsPage settingsPage)
        {
            InitializeComponent();

            editTagModel = new TagModel();
            this.tagModel = tagModel;
            this.settingsPage = settingsPage;
            editTagModel.Id = tagModel.Id;
            editTagModel.Name = tagModel.Name;
            editTagModel.Data = tagModel.Data;
            editTagModel.IsDefault = tagModel.IsDefault;

            // Chooses the default flag. With an empty list the tag is always made default. With
            // tags present, a new tag (empty Id) is made default only when none of them is default
            // already. An existing tag keeps its own flag.
            if (settingsPage.Tags.Count == 0)
            {
                editTagModel.IsDefault = true;
            }
            else if (!settingsPage.Tags.Any(t => t.IsDefault) && string.IsNullOrEmpty(editTagModel.Id))
            {
                editTagModel.IsDefault = true;
            }

            BindingContext = editTagModel;

            MessagingCenter.Subscribe<Application>(Application.Current, "HideAds", (a) =>
            {
                adMobView.IsVisible = false;
            });

            MessagingCenter.Subscribe<Application>(Application.Current, "ShowAds", (a) =>
            {
                adMobView.IsVisible = true;
            });
        }

        async void Save_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(editTagModel.Name))
            {
                // The ad view is hidden while the alert is shown and shown again once the alert is
                // dismissed.
                MessagingCenter.Send<Application>(Application.Current, "HideAds");
                await DisplayAlert("Information", "Please enter tag name.", "OK");
                MessagingCenter.Send<Application>(Application.Current, "ShowAds");
                return;
            }
            
            if (string.IsNullOrEmpty(editTagModel.Data))
            {
                MessagingCenter.Send<Application>(Application.Current, "HideAds");
                await DisplayAlert("Information", "Please enter tag data.", "OK");
                MessagingCenter.Send<Application>(Application.Current, "ShowAds");
                return;
            }

            // An empty Id means the tag is new, so it gets a GUID and the copy itself joins the
            // list.
            if (string.IsNullOrEmpty(editTagModel.Id))
            {
                editTagModel.Id = Guid.NewGuid().ToString();
                settingsPage.AddTag(editTagModel);
            }

            // Every tag in the list is cleared. A new tag was added to the list just above and is
            // cleared too, so its flag is set again afterwards.
            if (editTagModel.IsDefault)
            {
                foreach (TagModel tag in settingsPage.Tags)
                {
                    tag.IsDefault = false;
                }

                editTagModel.IsDefault = true;
            }

            tagModel.Id = editTagModel.Id;
            tagModel.Name = editTagModel.Name;
            tagModel.Data = editTagModel.Data;
            tagModel.IsDefault = editTagModel.IsDefault;

            // The full list is stored and then persisted before the page closes.
            Settings settings = new Settings();
            settings.SaveTags(settingsPage.Tags.ToList());
            await settings.SaveSettings();

            await Navigation.PopModalAsync(true);
        }

        void Cancel_Clicked(object sender, EventArgs e)
        {
            Navigation.PopModalAsync(true);
        }
    }
}
