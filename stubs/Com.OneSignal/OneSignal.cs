// Stand-in for the Com.OneSignal package (not served here): the push notification service.
// A plain stand-in that takes the app's start-up calls and sends nothing.
using System.Collections.Generic;
using Com.OneSignal.Abstractions;

namespace Com.OneSignal.Abstractions
{
    public enum OSInFocusDisplayOption { None, InAppAlert, Notification }
}

namespace Com.OneSignal
{
    public class OneSignal
    {
        public static OneSignal Current { get; } = new OneSignal();

        public OneSignal StartInit(string appId) => this;

        public OneSignal Settings(Dictionary<string, bool> settings) => this;

        public OneSignal InFocusDisplaying(OSInFocusDisplayOption option) => this;

        public void EndInit()
        {
        }
    }
}
