/*
 * An Editor subclass that adds no members of its own.
 */
using Xamarin.Forms;

namespace NdefTagEmulator.Controls
{
    public class ExtendedEditor : Editor
    {
    }
}
