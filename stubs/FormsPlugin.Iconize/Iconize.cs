// Stand-in for the Xam.FormsPlugin.Iconize package (not served here): the icon views that SettingsPage.xaml uses.
// The icon is kept by its name (such as "fa-check"); no icon font is drawn.
using Xamarin.Forms;

namespace FormsPlugin.Iconize
{
    public class IconImage : Image
    {
        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(string), typeof(IconImage));
        public static readonly BindableProperty IconSizeProperty = BindableProperty.Create(nameof(IconSize), typeof(float), typeof(IconImage), 0f);
        public static readonly BindableProperty IconColorProperty = BindableProperty.Create(nameof(IconColor), typeof(Color), typeof(IconImage), Color.Default);

        public string Icon
        {
            get => (string)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public float IconSize
        {
            get => (float)GetValue(IconSizeProperty);
            set => SetValue(IconSizeProperty, value);
        }

        public Color IconColor
        {
            get => (Color)GetValue(IconColorProperty);
            set => SetValue(IconColorProperty, value);
        }
    }

    public class IconButton : Button
    {
    }
}
