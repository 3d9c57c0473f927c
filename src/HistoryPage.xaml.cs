/*
 * Sets up a page bound to a view model built from the tag database instance, settings and the main
 * page, and shows or hides its ad view when the application sends "ShowAds" or "HideAds".
 */
namespace NdefTagEmulator
{
	using System;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	using Data;
	using ViewModels;
	using Services;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoryPage : ContentPage
    {
		public HistoryPage(MainPage mainPage)
		{
			InitializeComponent();
			BindingContext = new HistoryViewModel(
				DependencyService.Get<TagDatabaseService>().Instance,
				DependencyService.Get<Settings>(),
				mainPage);

			// Subscriptions are keyed to Application.Current as sender, so any part of the app
			// sending these messages from it toggles this page's ad view.
			MessagingCenter.Subscribe<Application>(Application.Current, "HideAds", (a) => {
				adMobView.IsVisible = false;
			});
			MessagingCenter.Subscribe<Application>(Application.Current, "ShowAds", (a) => {
				adMobView.IsVisible = true;
			});
		}
	}
}
