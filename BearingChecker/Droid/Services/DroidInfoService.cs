/*
 * Reports the app's version name from the package manager, and Android as the platform.
 */
using Android.App;
using BearingChecker.Core.Services;

namespace BearingChecker.Droid.Services
{
    public class DroidInfoService : IInfoService
    {
        public string GetCurrentVersion()
        {
            var context = Application.Context;
            // Flags 0 asks for the basic package info only.
            return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
        }

        public OSType GetCurrentOS()
        {
            return OSType.Android;
        }
    }
}
