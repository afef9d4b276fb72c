/*
 * Starts the shared core app on Android through MvvmCross's AppCompat setup: CreateApp supplies
 * Core.App and CreateViewPresenter supplies DroidPresenter, which gets a FragmentTypeLookup over
 * this assembly. InitializeFirstChance fills the IoC container with the platform services the core
 * resolves through its interfaces. FillTargetFactories adds two binding target names that layouts
 * can use next to the built-in ones.
 */
using Android.Content;
using Android.Widget;
using BearingChecker.Core.Accelerometer;
using BearingChecker.Core.AudioBuffer;
using BearingChecker.Core.FileManagment;
using BearingChecker.Core.Profile;
using BearingChecker.Droid.Accelerometer;
using BearingChecker.Droid.AudioBuffer;
using BearingChecker.Droid.Classes;
using BearingChecker.Droid.FileManagement;
using BearingChecker.Droid.Profile;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.IoC;

namespace BearingChecker.Droid
{
    /// <summary>
    /// Starts the core app on Android: platform services, the presenter and the custom bindings.
    /// Converters are registered by name from this assembly, and the plugin bootstraps run, in the
    /// base setup.
    /// </summary>
    public class Setup : MvxAppCompatSetup
    {
        public Setup(Context applicationContext) : base(applicationContext)
        {
        }

        protected override IMvxApplication CreateApp()
        {
            return new Core.App();
        }

        protected override IMvxAndroidViewPresenter CreateViewPresenter()
        {
            // The lookup is given this assembly only.
            return new DroidPresenter(new FragmentTypeLookup(GetType().Assembly));
        }

        protected override void InitializeFirstChance()
        {
            base.InitializeFirstChance();

            // Every *Service class of this assembly serves its Core interface.
            GetType().Assembly.CreatableTypes()
                .EndingWith("Service")
                .AsInterfaces()
                .RegisterAsLazySingleton();

            // Each of these is built on its first Resolve, and that single instance is then shared
            // by all later resolves of the interface.
            Mvx.LazyConstructAndRegisterSingleton<IAudioBuffer, DroidAudioBuffer>();
            Mvx.LazyConstructAndRegisterSingleton<IFileManagment, DroidFileManagement>();
            Mvx.LazyConstructAndRegisterSingleton<IAccelerometer, DroidAccelerometer>();
            Mvx.LazyConstructAndRegisterSingleton<IUserInfo, DroidUserInfo>();
        }

        protected override void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
            // The base call fills in MvvmCross's standard target factories, so the two names below
            // are added alongside them rather than replacing them.
            base.FillTargetFactories(registry);
            // A binding that names "ImageAlpha" on an ImageView, or "ShapeColor" on a
            // RelativeLayout, is routed to these target bindings.
            registry.RegisterCustomBindingFactory<ImageView>("ImageAlpha", view => new ImageViewAlphaTargetBinding(view));
            registry.RegisterCustomBindingFactory<RelativeLayout>("ShapeColor", view => new ViewDrawableShapeColorTargetBinding(view));
        }
    }
}
