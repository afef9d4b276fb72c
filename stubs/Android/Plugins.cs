// Stand-in for the plugins the Android side starts: MvvmCross's colour plugin (MvvmCross.Plugins.Color: the
// NativeColor converter, MvxColor to Android's Color), Plugin.Permissions and Xamarians.CropImage.
using System;
using System.Globalization;
using Android.App;
using Android.Content.PM;
using MvvmCross.Platform;
using MvvmCross.Platform.Converters;
using MvvmCross.Platform.Plugins;
using MvvmCross.Platform.UI;

namespace MvvmCross.Plugins.Color
{
    /// <summary>
    /// Imitates the colour, permissions and crop-image plugins with minimal bodies.
    /// </summary>
    public class PluginLoader : IMvxPluginLoader
    {
        public void EnsureLoaded() => Mvx.Resolve<IMvxValueConverterRegistry>().AddOrOverwrite("NativeColor", new MvxNativeColorValueConverter());

        private sealed class MvxNativeColorValueConverter : MvxValueConverter<MvxColor, Android.Graphics.Color>
        {
            protected override Android.Graphics.Color Convert(MvxColor value, Type targetType, object parameter, CultureInfo culture)
                => value == null ? Android.Graphics.Color.Transparent : new Android.Graphics.Color(value.R, value.G, value.B, value.A);
        }
    }
}

namespace Plugin.Permissions
{
    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        /// <summary>
        /// Empty in this stub, unlike Plugin.Permissions, which completes pending permission
        /// requests here.
        /// </summary>
        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
    }
}

namespace Xamarians.CropImage.Droid
{
    public static class CropImageServiceAndroid
    {
        public static void Initialize(Activity activity) { }
    }
}
