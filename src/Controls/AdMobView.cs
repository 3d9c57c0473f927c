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
        /// The ad-free purchase takes effect at the next start, so it is read once.
        /// </summary>
        public bool IsAdFree { get; } = new Settings().IsAdFree;
    }
}
