/*
 * Bootstrap action that makes MvvmCross load the Color plugin on Android.
 */
using MvvmCross.Platform.Plugins;

namespace BearingChecker.Droid.Bootstrap
{
    public class ColorPluginBootstrap : MvxPluginBootstrapAction<MvvmCross.Plugins.Color.PluginLoader>
    {
        public ColorPluginBootstrap()
        {

        }
    }
}
