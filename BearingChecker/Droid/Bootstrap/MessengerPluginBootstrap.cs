/*
 * Bootstrap action that makes MvvmCross load the Messenger plugin during Android setup.
 */
using MvvmCross.Platform.Plugins;

namespace BearingChecker.Droid.Bootstrap
{
    public class MessengerPluginBootstrap : MvxPluginBootstrapAction<MvvmCross.Plugins.Messenger.PluginLoader>
    {
        public MessengerPluginBootstrap()
        {
        }
    }
}
