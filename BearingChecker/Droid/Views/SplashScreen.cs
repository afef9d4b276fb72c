/*
 * A portrait-only launcher activity that shows the SplashScreen layout while MvvmCross starts the
 * app.
 */
using Android.App;
using Android.Content.PM;
using MvvmCross.Droid.Views;

namespace BearingChecker.Droid.Views
{
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme", MainLauncher = true, Icon = "@mipmap/ic_launcher",
         ScreenOrientation = ScreenOrientation.Portrait)]
    public class SplashScreen : MvxSplashScreenActivity
    {
        /// <summary>
        /// The base class receives the splash layout resource to display.
        /// </summary>
        public SplashScreen()
            : base(Resource.Layout.SplashScreen)
        {
        }
    }
}
