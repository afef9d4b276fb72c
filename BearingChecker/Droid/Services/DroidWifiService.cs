/*
 * Opens the system Wi-Fi settings screen from the current top activity, on its UI thread, so it
 * can be called from any thread.
 */
using Android.Content;
using BearingChecker.Core.Services;
using MvvmCross.Platform;
using MvvmCross.Platform.Droid.Platform;

namespace BearingChecker.Droid.Services
{
    public class DroidWifiService : IWifiService
    {
        public void OpenWiFiSettings()
        {
            var activity = Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
            activity.RunOnUiThread(() => activity.StartActivity(new Intent(Android.Provider.Settings.ActionWifiSettings)));
        }
    }
}
