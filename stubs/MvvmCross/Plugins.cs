// Stand-in for MvvmCross 5's plugin bootstrap (MvvmCross.Platform.Plugins) and the messenger
// plugin's message base and loader (MvvmCross.Plugins.Messenger).
using System;
using MvvmCross.Platform.Plugins;

namespace MvvmCross.Platform.Plugins
{
    public interface IMvxPluginLoader
    {
        void EnsureLoaded();
    }

    public interface IMvxBootstrapAction
    {
        void Run();
    }

    public class MvxPluginBootstrapAction<TPlugin> : IMvxBootstrapAction where TPlugin : IMvxPluginLoader, new()
    {
        public virtual void Run() => new TPlugin().EnsureLoaded();
    }
}

namespace MvvmCross.Plugins.Messenger
{
    public abstract class MvxMessage
    {
        protected MvxMessage(object sender)
        {
            Sender = sender;
        }

        public object Sender { get; }
    }

    public class PluginLoader : IMvxPluginLoader
    {
        /// <summary>
        /// No view model asks for the messenger itself, so there is nothing to register.
        /// </summary>
        public void EnsureLoaded()
        {
        }
    }
}
