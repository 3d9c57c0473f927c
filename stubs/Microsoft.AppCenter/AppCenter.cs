// Stand-in for the Microsoft.AppCenter, .Analytics and .Crashes packages (not served here): the analytics service.
// A plain stand-in that takes the app's start-up call and sends nothing.
namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params System.Type[] services)
        {
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
    }
}
