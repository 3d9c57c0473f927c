using NdefTagEmulator.Services;
using Xamarin.Forms;

namespace NdefTagEmulator.Controls
{
    public class AdMobView : View
    {
        public static readonly BindableProperty AdUnitIdProperty = BindableProperty.Create(nameof(AdUnitId), typeof(string), typeof(AdMobView), string.Empty);

        public string AdUnitId
        {
            get => (string)GetValue(AdUnitIdProperty);
            set => SetValue(AdUnitIdProperty, value);
        }

        /// <summary>
        /// Read when the banner is made: the ad-free purchase asks the user to restart the app
        /// </summary>
        public bool IsAdFree { get; } = new Settings().IsAdFree;
    }
}
