/*
 * View model for a modal list of tag history records loaded once from TagDatabase at construction.
 * The full list lives in tags, while FilteredTags is a lazily built, newest-first view of it that
 * FilterTags discards and the Search setter refreshes; select-all, delete and export work on that
 * filtered view. Commands are created on first access and cached in their fields. Delete removes
 * records from the database and both lists, and export may first require a one-time purchase
 * through PaymentService and, on Android, storage permission before writing a CSV through the
 * platform INFCService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NdefTagEmulator.Data;
using NdefTagEmulator.Interfaces;
using NdefTagEmulator.Services;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;

namespace NdefTagEmulator.ViewModels
{
    public class HistoryViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing fields for commands created lazily by their properties, so every binding
        /// receives the same instance.
        /// </summary>
        Command navigateCommand, updateviewCommand, editCommad, deleteCommand, selectAllCommand, exportCommand, closeCommand;
        /// <summary>
        /// tags holds every loaded record; filteredTags caches the current search result and is
        /// null until FilteredTags next rebuilds it.
        /// </summary>
        List<TagHistoryViewModel> tags, filteredTags;
        string editImage, search;
        public bool showEditMode, isProcessing;

        private readonly TagDatabase database;
        private readonly Settings settings;
        private readonly MainPage mainPage;

        public HistoryViewModel(TagDatabase database, Settings settings,MainPage mainPage)
        {       
            this.database = database;
            this.settings = settings;
            this.mainPage = mainPage;

            // The history is read from the database only here, so records added to the database
            // later are not shown by this instance.
            this.tags = new List<TagHistoryViewModel>(database.GetHistory().Select(th => { return new TagHistoryViewModel(th); }));

            editImage = "fa-edit";
            // Set through the property so PropertyChanged is raised and, on iOS, the icon is set
            // to match.
            ShowEditMode = false;

        }

        public Command NavigateCommand
        {
            get
            {
                // Handles a tapped list item: after confirmation it passes the record's Value and
                // Type to SetDefaultTagText and closes the modal. The tapped item is cast with as,
                // so it must be a TagHistoryViewModel; cancelling only sends ShowAds.
                return navigateCommand ??
                       (navigateCommand = new Command<ItemTappedEventArgs>(async (tagHistory) =>
                       {
                           MessagingCenter.Send(Application.Current, "HideAds");
                           if (!await Application.Current.MainPage.DisplayAlert("History", "Do you want to load this tag?", "OK", "Cancel"))
                           {
                               MessagingCenter.Send(Application.Current, "ShowAds");
                               return;
                           }
                           Device.BeginInvokeOnMainThread(() => {
                               mainPage?.SetDefaultTagText((tagHistory.Item as TagHistoryViewModel).TagHistory.Value, (tagHistory.Item as TagHistoryViewModel).TagHistory.Type);
                               mainPage?.Navigation.PopModalAsync();
                           });
                           MessagingCenter.Send(Application.Current, "ShowAds");

                       }));
            }
        }
        public Command CloseCommand
        {
            get
            {
                return closeCommand ??
                       (closeCommand = new Command(() =>
                       {
                           Device.BeginInvokeOnMainThread(() =>
                           {
                               mainPage?.Navigation.PopModalAsync();
                           });
                       }));
            }
        }

        public Command UpdateViewCommand
        {
            get
            {
                // Forces FilteredTags to be rebuilt from tags and the current search, on the main
                // thread.
                return updateviewCommand ??
                    (updateviewCommand = new Command(() =>
                    {
                        Device.BeginInvokeOnMainThread(()=> 
                        {
                            FilterTags();                       
                        });
                    }));
            }
        }
        public Command EditCommad
        {
            get
            {
                return editCommad ??
                    (editCommad = new Command(() =>
                    {
                        // Leaving edit mode clears the selection on every record, including ones
                        // hidden by the current search, so no stale selection carries into a later
                        // delete.
                        ShowEditMode = !ShowEditMode;
                        if (!showEditMode)
                        {
                            foreach (var item in tags)
                            {
                                item.IsSelected = false;
                            }
                        }
                    }));
            }
        }

        public Command SelectAllCommand
        {
            get
            {
                return selectAllCommand ??
                    (selectAllCommand = new Command(() =>
                    {
                        // Selects only the records in the current filtered view, so a following
                        // delete leaves records hidden by the search untouched.
                        foreach (var item in filteredTags)
                        {
                            item.IsSelected = true;
                        }
                    }));
            }
        }

        public Command DeleteCommand
        {
            get
            {
                return deleteCommand ??
                    (deleteCommand = new Command(async () =>
                    {
                        MessagingCenter.Send(Application.Current, "HideAds");

                        if (!await Application.Current.MainPage.DisplayAlert("Delete", "Are you sure you want to delete selected items?", "OK", "Cancel"))
                        {
                            MessagingCenter.Send(Application.Current, "ShowAds");
                            return;
                        }

                        // ToList snapshots the selected items because DeleteTag removes them from
                        // filteredTags, and changing a List while enumerating it would throw.
                        foreach (TagHistoryViewModel current in filteredTags.Where(p => p.IsSelected).ToList())
                        {
                            DeleteTag(current);
                        }

                        // The cached list was edited in place, so it is discarded and
                        // PropertyChanged is raised to make the bound view reload it.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            FilterTags();
                        });

                        MessagingCenter.Send(Application.Current, "ShowAds");

                    }));
            }
        }


        public Command ExportCommand
        {
            get
            {
                return exportCommand ??
                    (exportCommand = new Command(async () =>
                    {
                        // isProcessing stops a second tap from starting another purchase or export
                        // while one is running; the outer finally clears it on every exit,
                        // including the early returns.
                        if (isProcessing)
                            return;

                        try
                        {
                            isProcessing = true;

                            var secretProduct = @"exporttag";

                            // Export is unlocked once: a successful purchase, or one found among
                            // earlier purchases, sets IsExportEnabled and saves settings so later
                            // exports skip the store.
                            if (!settings.IsExportEnabled) //lock payment
                            {
                                MessagingCenter.Send(Application.Current, "HideAds");
                                var result = await PaymentService.MakePurchase(secretProduct);

                                if (result.Success)
                                {
                                    settings.IsExportEnabled = true;
                                    await settings.SaveSettings();

                                    if(result.ShowSuccessMessage)
                                    {
                                        Device.BeginInvokeOnMainThread(async () => {
                                            await Application.Current.MainPage.DisplayAlert("NDEF Tag Emulator", $"Thank you for your purchase!", "OK");
                                            MessagingCenter.Send(Application.Current, "ShowAds");
                                        });
                                    }
                                }
                                else
                                {
                                    // An unsuccessful purchase stops the export without writing a
                                    // file.
                                    return;
                                }
                            }

                            if (Device.RuntimePlatform == "Android")
                            {
                                // Storage permission is checked only on Android; when the platform
                                // says a rationale should be shown, the user is told to grant
                                // access and the export stops instead of requesting again.
                                PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);

                                if (status != PermissionStatus.Granted)
                                {
                                    MessagingCenter.Send(Application.Current, "HideAds");

                                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage))
                                    {
                                        await Application.Current.MainPage.DisplayAlert("Error", "Please grand access to storage", "OK");
                                        MessagingCenter.Send(Application.Current, "ShowAds");
                                        return;
                                    }

                                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
                                    // The request result replaces status only when it contains
                                    // Storage; otherwise the earlier non-granted status stands and
                                    // the check below aborts.
                                    if (results.ContainsKey(Permission.Storage))
                                        status = results[Permission.Storage];

                                }

                                if (status != PermissionStatus.Granted)
                                {
                                    MessagingCenter.Send(Application.Current, "ShowAds");
                                    return;
                                }
                            }

                            var csv = new System.Text.StringBuilder();

                            // One CSV row per visible record, in the filtered newest-first order,
                            // holding the value followed by the date in its default string form.
                            foreach (var tag in filteredTags)
                            {
                                string value = tag.TagHistory.Value;
                                // Values containing a comma, quote or line break are quoted with
                                // inner quotes doubled, e.g. say "hi", becomes "say ""hi"","; a
                                // null value makes the comparison false and String.Join writes it
                                // as an empty field.
                                if (value?.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0)
                                    value = "\"" + value.Replace("\"", "\"\"") + "\"";
                                csv.Append(String.Join(",", new string[] { value, tag.TagHistory.Date.ToString() }));
                                csv.AppendLine();
                            }

                            try
                            {
                                // IsInitializing is raised for the duration of the platform save
                                // and reset in the finally block even if SaveFile throws.
                                IsInitializing = true;

                                string result = await DependencyService.Get<INFCService>().SaveFile(csv.ToString(), "tags.csv");
                                // SaveFile's result is shown to the user as the saved location; a
                                // null or empty result is treated as a failed export.
                                if (!string.IsNullOrEmpty(result))
                                {
                                    if (Device.RuntimePlatform == "iOS")
                                        await Application.Current.MainPage.DisplayAlert("Export", "History is saved to: " + result + ". You could open it with Files app on your iPhone or with iTunes on your Mac/PC.", "OK");
                                    else
                                    {
                                        MessagingCenter.Send(Application.Current, "HideAds");
                                        await Application.Current.MainPage.DisplayAlert("Export", "History is saved to: " + result + ".", "OK");
                                        MessagingCenter.Send(Application.Current, "ShowAds");
                                    }
                                }
                                else
                                {
                                    MessagingCenter.Send(Application.Current, "HideAds");
                                    await Application.Current.MainPage.DisplayAlert("Error", "Export failed.", "OK");
                                    MessagingCenter.Send(Application.Current, "ShowAds");
                                }
                            }
                            finally
                            {
                                IsInitializing = false;
                            }
                        }
                        finally
                        {
                            isProcessing = false;
                        }

                    }));
            }
        }

        public bool ShowEditMode
        {
            get { return showEditMode; }
            // Raises the change and, on iOS only, swaps the edit button icon between the edit and
            // check-square glyphs.
            set
            {
                showEditMode = value;
                OnPropertyChanged("ShowEditMode");
                if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
                {
                    EditImage = showEditMode ? "fa-check-square" : "fa-edit";
                }
            }
        }

        public string Search
        {
            get { return search; }
            set
            {
                // Unchanged text is ignored, so the filtered list is rebuilt only when the search
                // text actually changes.
                if (search == value)
                    return;
                search = value;
                OnPropertyChanged("Search");
                FilterTags();
            }
        }


        public string EditImage
        {
            get { return editImage; }
            set { editImage = value; OnPropertyChanged("EditImage"); }
        }

        public List<TagHistoryViewModel> FilteredTags
        {
            get
            {
                // Rebuilt lazily after FilterTags clears it. With no search, all records are
                // sorted newest first; otherwise a case-insensitive substring match on Value or on
                // the date's string form, e.g. search "abc" matches value "xABCy". Records with a
                // null Value are excluded only while searching.
                if (filteredTags == null)
                {
                    if (string.IsNullOrEmpty(search))
                        filteredTags = tags.OrderByDescending(p => p.TagHistory.Date).ToList();
                    else
                        filteredTags = tags.Where(p => p.TagHistory.Value != null
                                                       && (p.TagHistory.Value.ToLowerInvariant().Contains(search.ToLowerInvariant())
                                                           || p.TagHistory.Date.ToString().ToLowerInvariant().Contains(search.ToLowerInvariant()))).OrderByDescending(p => p.TagHistory.Date).ToList();
                }
                return filteredTags;
            }
        }

        public List<TagHistoryViewModel> Tags
        {
            get
            {
                return tags;
            }
        }

        /// <summary>
        /// Discards the cached view and raises FilteredTags so the binding reads the getter again,
        /// which rebuilds it from tags and search.
        /// </summary>
        public void FilterTags()
        {
            filteredTags = null;
            OnPropertyChanged("FilteredTags");
        }

        /// <summary>
        /// Removes the record from the database first, then from both in-memory lists; callers must
        /// refresh FilteredTags afterwards for the view to update.
        /// </summary>
        private void DeleteTag(TagHistoryViewModel current)
        {
            //delete database
            database.Delete(current.TagHistory);

            //delete from lists
            filteredTags.Remove(current);
            tags.Remove(current);
        }
    }

    /// <summary>
    /// Wraps one TagHistory record with a selection flag for edit mode; IsSelected raises
    /// PropertyChanged so bound views follow changes made by select-all or by leaving edit mode.
    /// </summary>
    public class TagHistoryViewModel :BaseViewModel
    {
        bool isSelected;
        public TagHistoryViewModel(TagHistory tagHistory)
        {
            TagHistory = tagHistory;
        }

        public TagHistory TagHistory { get; private set; }

        public bool IsSelected 
        { 
            get
            {
                return isSelected;
            }
            set
            {
                isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
    }
}
