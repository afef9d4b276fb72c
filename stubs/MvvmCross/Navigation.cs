// Stand-in for MvvmCross 5's navigation service, view presenter contract and setup sequence
// (MvvmCross.Core.Navigation, MvvmCross.Core.Views, MvvmCross.Core.Platform).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.Converters;
using MvvmCross.Platform.Platform;
using MvvmCross.Platform.Plugins;

namespace MvvmCross.Core.Views
{
    /// <summary>
    /// This stub's presenter contract has only Show and Close, whereas MvvmCross's
    /// IMvxViewPresenter also declares ChangePresentation for presentation hints, so nothing that
    /// relies on hints can be routed through this presenter.
    /// </summary>
    public interface IMvxViewPresenter
    {
        void Show(MvxViewModelRequest request);
        void Close(IMvxViewModel viewModel);
    }
}

namespace MvvmCross.Core.Navigation
{
    public interface IMvxNavigationService
    {
        Task Navigate<TViewModel>() where TViewModel : IMvxViewModel;
        Task Navigate<TViewModel, TParameter>(TParameter parameter) where TViewModel : IMvxViewModel<TParameter>;
        Task Navigate(Type viewModelType);
        Task<bool> Close(IMvxViewModel viewModel);
    }

    /// <summary>
    /// Builds the view model through the container, starts it, then hands it to the presenter.
    /// </summary>
    public class MvxNavigationService : IMvxNavigationService
    {
        public Task Navigate<TViewModel>() where TViewModel : IMvxViewModel => Navigate(typeof(TViewModel));

        public Task Navigate<TViewModel, TParameter>(TParameter parameter) where TViewModel : IMvxViewModel<TParameter>
        {
            var viewModel = (TViewModel)Mvx.IocConstruct(typeof(TViewModel));
            viewModel.Prepare(parameter);
            return Show(viewModel);
        }

        public Task Navigate(Type viewModelType) => Show((IMvxViewModel)Mvx.IocConstruct(viewModelType));

        private Task Show(IMvxViewModel viewModel)
        {
            viewModel.Start();
            OnMainThread(() => Mvx.Resolve<IMvxViewPresenter>().Show(new MvxViewModelInstanceRequest(viewModel)));
            return Task.CompletedTask;
        }

        public Task<bool> Close(IMvxViewModel viewModel)
        {
            OnMainThread(() => Mvx.Resolve<IMvxViewPresenter>().Close(viewModel));
            return Task.FromResult(true);
        }

        /// <summary>
        /// The presenter works on the main thread when a platform provides one.
        /// </summary>
        private static void OnMainThread(Action action)
        {
            if (Mvx.CanResolve<IMvxMainThreadDispatcher>())
                Mvx.Resolve<IMvxMainThreadDispatcher>().RequestMainThreadAction(action);
            else
                action();
        }
    }
}

namespace MvvmCross.Core.Platform
{
    /// <summary>
    /// The start-up sequence: platform services, presenter, navigation, converters, plugins, then the app.
    /// </summary>
    public abstract class MvxSetup
    {
        public virtual void Initialize()
        {
            InitializePlatformServices();
            Mvx.RegisterSingleton<IMvxViewPresenter>(CreateViewPresenter());
            Mvx.RegisterSingleton<Navigation.IMvxNavigationService>(new Navigation.MvxNavigationService());
            var converters = new MvxValueConverterRegistry();
            Mvx.RegisterSingleton<IMvxValueConverterLookup>(converters);
            Mvx.RegisterSingleton<IMvxValueConverterRegistry>(converters);
            FillValueConverters(converters);
            foreach (var type in GetType().Assembly.GetTypes().Where(t => typeof(IMvxBootstrapAction).IsAssignableFrom(t) && !t.IsAbstract))
                ((IMvxBootstrapAction)Activator.CreateInstance(type)).Run();
            InitializeFirstChance();
            CreateApp().Initialize();
        }

        protected virtual void InitializePlatformServices() { }
        protected abstract IMvxApplication CreateApp();
        protected abstract IMvxViewPresenter CreateViewPresenter();
        protected virtual void InitializeFirstChance() { }

        /// <summary>
        /// Each converter of the setup's assembly is registered under its name less "ValueConverter" or "Converter".
        /// </summary>
        protected virtual void FillValueConverters(IMvxValueConverterRegistry registry)
        {
            foreach (var type in GetType().Assembly.GetTypes()
                         .Where(t => typeof(IMvxValueConverter).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null))
            {
                var name = type.Name.EndsWith("ValueConverter") ? type.Name.Substring(0, type.Name.Length - 14)
                         : type.Name.EndsWith("Converter") ? type.Name.Substring(0, type.Name.Length - 9) : type.Name;
                registry.AddOrOverwrite(name, (IMvxValueConverter)Activator.CreateInstance(type));
            }
        }
    }
}
