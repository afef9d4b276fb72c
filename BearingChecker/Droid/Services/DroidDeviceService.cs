using Android;
using Android.App;
using Android.Content.PM;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using BearingChecker.Core.Services;
using MvvmCross.Platform;
using MvvmCross.Platform.Droid.Platform;

namespace BearingChecker.Droid.Services
{
    /// <summary>
    /// Orientation of the top activity and the storage permission screenshots need.
    /// </summary>
    public class DroidDeviceService : IDeviceService
    {
        private const int PERMISSIONS_REQUEST_CODE = 1;

        private Activity TopActivity => Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity;

        public void SetLandscapeMode()
        {
            TopActivity.RequestedOrientation = ScreenOrientation.Landscape;
        }

        public void SetPortraitMode()
        {
            TopActivity.RequestedOrientation = ScreenOrientation.Portrait;
        }

        /// <summary>
        /// True when storage may be written; otherwise asks for it when bPopup is set.
        /// </summary>
        public bool CheckPermissions(bool bPopup = true)
        {
            bool granted = ContextCompat.CheckSelfPermission(Application.Context, Manifest.Permission.WriteExternalStorage) == Permission.Granted;
            if (!granted && bPopup)
                ActivityCompat.RequestPermissions(TopActivity, new[] { Manifest.Permission.WriteExternalStorage }, PERMISSIONS_REQUEST_CODE);
            return granted;
        }
    }
}
