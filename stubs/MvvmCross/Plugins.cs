// Stand-in for MvvmCross 5's plugin bootstrap (MvvmCross.Platform.Plugins) and the messenger
// plugin (MvvmCross.Plugins.Messenger): a hub that delivers each published message to its subscribers.
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Platform;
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

    public sealed class MvxSubscriptionToken : IDisposable
    {
        private readonly Action _unsubscribe;

        internal MvxSubscriptionToken(Action unsubscribe)
        {
            _unsubscribe = unsubscribe;
        }

        public void Dispose() => _unsubscribe();
    }

    public interface IMvxMessenger
    {
        MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage;
        void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
    }

    public class MvxMessengerHub : IMvxMessenger
    {
        private readonly List<KeyValuePair<Type, Action<MvxMessage>>> _subscriptions = new List<KeyValuePair<Type, Action<MvxMessage>>>();

        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage
        {
            var subscription = new KeyValuePair<Type, Action<MvxMessage>>(typeof(TMessage), m => deliveryAction((TMessage)m));
            lock (_subscriptions) _subscriptions.Add(subscription);
            return new MvxSubscriptionToken(() => { lock (_subscriptions) _subscriptions.Remove(subscription); });
        }

        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
        {
            List<KeyValuePair<Type, Action<MvxMessage>>> targets;
            lock (_subscriptions) targets = _subscriptions.Where(s => s.Key.IsInstanceOfType(message)).ToList();
            foreach (var target in targets)
                target.Value(message);
        }
    }

    public class PluginLoader : IMvxPluginLoader
    {
        public void EnsureLoaded() => Mvx.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
    }
}
