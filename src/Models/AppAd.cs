/*
 * Plain data holder for an app's name, description and image.
 */
namespace NdefTagEmulator.Models
{
    public class AppAd
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Image { get; set; }
    }
}
