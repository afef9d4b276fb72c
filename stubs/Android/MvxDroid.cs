// Stand-in for MvvmCross 5's Android layer (MvvmCross.Droid.*, MvvmCross.Platform.Droid.Platform): the Android
// setup on top of the core MvxSetup, the splash screen that runs it, activities and fragments that carry a view
// model and a binding context, and the presenter contracts.
using System;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Core.Platform;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.Droid.Platform;
using MvvmCross.Platform.Platform;

namespace MvvmCross.Platform.Droid.Platform
{
    /// <summary>
    /// Imitates the Android side of MvvmCross: a setup that registers platform services, a splash
    /// activity that runs it, and activities and fragments that own a view model and a binding
    /// context.
    /// </summary>
    public interface IMvxAndroidCurrentTopActivity
    {
        Activity Activity { get; }
    }
}

namespace MvvmCross.Droid.Views.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class MvxActivityPresentationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class MvxFragmentPresentationAttribute : Attribute
    {
        public MvxFragmentPresentationAttribute(Type activityHostViewModelType = null, int fragmentContentId = 0, bool addToBackStack = false)
        {
            ActivityHostViewModelType = activityHostViewModelType;
            FragmentContentId = fragmentContentId;
            AddToBackStack = addToBackStack;
        }

        public Type ActivityHostViewModelType { get; }
        public int FragmentContentId { get; }
        public bool AddToBackStack { get; }
    }
}

namespace MvvmCross.Droid.Views
{
    public interface IMvxAndroidView
    {
        IMvxViewModel ViewModel { get; }
    }

    public interface IMvxAndroidViewPresenter : IMvxViewPresenter { }

    public interface IMvxAndroidViewModelRequestTranslator
    {
        Intent GetIntentFor(MvxViewModelRequest request);
    }

    internal static class MvxActivityHelper
    {
        /// <summary>The view-model type of an MvxActivity&lt;T&gt; or MvxAppCompatActivity&lt;T&gt;, null for another type.</summary>
        internal static Type ViewModelType(Type activityType)
        {
            for (var t = activityType; t != null; t = t.BaseType)
                if (t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(MvxActivity<>) || t.GetGenericTypeDefinition() == typeof(Support.V7.AppCompat.MvxAppCompatActivity<>)))
                    return t.GetGenericArguments()[0];
            return null;
        }

        /// <summary>The view model of the request the intent carries, or a new one.</summary>
        internal static IMvxViewModel ViewModelFor(Activity activity)
        {
            if (activity.Intent?.ViewModelRequest is MvxViewModelInstanceRequest request)
                return request.ViewModelInstance;
            var type = ViewModelType(activity.GetType());
            if (type == null)
                return null;
            var viewModel = (IMvxViewModel)Mvx.IocConstruct(type);
            viewModel.Start();
            return viewModel;
        }
    }

    /// <summary>
    /// Derives from the support library's activity, so that MvxAppCompatActivity is this activity as it is.
    /// </summary>
    public class MvxActivity : Android.Support.V7.App.AppCompatActivity, IMvxAndroidView, IMvxBindingContextOwner, IMvxLayoutInflaterHolder
    {
        private IMvxViewModel _viewModel;

        public MvxActivity() { BindingContext = new MvxAndroidBindingContext(this, this); }

        public IMvxBindingContext BindingContext { get; set; }

        public IMvxViewModel ViewModel
        {
            get => _viewModel;
            set
            {
                _viewModel = value;
                BindingContext.DataContext = value;
                OnViewModelSet();
            }
        }

        protected virtual void OnViewModelSet() { }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ViewModel = MvxActivityHelper.ViewModelFor(this);
        }

        /// <summary>The layout is inflated with its bindings, in the activity's binding context.</summary>
        public override void SetContentView(int layoutResID) => SetContentView(((IMvxAndroidBindingContext)BindingContext).BindingInflate(layoutResID, null));

        protected override void OnResume()
        {
            base.OnResume();
            ViewModel?.ViewAppeared();
        }

        protected override void OnPause()
        {
            base.OnPause();
            ViewModel?.ViewDisappearing();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            BindingContext.ClearAllBindings();
        }
    }

    public class MvxActivity<TViewModel> : MvxActivity where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }
    }

    /// <summary>Shows its layout, then runs the app's Setup once and starts the app.</summary>
    public abstract class MvxSplashScreenActivity : Activity
    {
        private static bool _started;
        private readonly int _resourceId;

        protected MvxSplashScreenActivity(int resourceId) { _resourceId = resourceId; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(_resourceId);
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (_started)
                return;
            _started = true;
            // The setup runs here as one posted message on the main looper, unlike MvvmCross 5,
            // whose splash screen runs the secondary initialization on a background thread.
            Looper.MainLooper.Post(() =>
            {
                var setupType = GetType().Assembly.GetTypes().First(t => typeof(Platform.MvxAndroidSetup).IsAssignableFrom(t) && !t.IsAbstract);
                ((MvxSetup)Activator.CreateInstance(setupType, ApplicationContext)).Initialize();
                Mvx.Resolve<IMvxAppStart>().Start();
            });
        }
    }
}

namespace MvvmCross.Droid.Platform
{
    public abstract class MvxAndroidSetup : MvxSetup
    {
        protected MvxAndroidSetup(Context applicationContext) { ApplicationContext = applicationContext; }

        protected Context ApplicationContext { get; }

        protected abstract override IMvxAndroidViewPresenter CreateViewPresenter();

        protected override void InitializePlatformServices()
        {
            base.InitializePlatformServices();
            Mvx.RegisterSingleton<IMvxMainThreadDispatcher>(new MainThreadDispatcher());
            Mvx.RegisterSingleton<IMvxAndroidCurrentTopActivity>(new CurrentTopActivity());
            Mvx.RegisterSingleton<IMvxAndroidViewModelRequestTranslator>(new RequestTranslator(GetType().Assembly));
            var registry = new MvxTargetBindingFactoryRegistry();
            Mvx.RegisterSingleton<IMvxTargetBindingFactoryRegistry>(registry);
            FillTargetFactories(registry);
        }

        /// <summary>The presenter the core setup registered is the Android presenter too.</summary>
        protected override void InitializeFirstChance()
        {
            base.InitializeFirstChance();
            Mvx.RegisterSingleton((IMvxAndroidViewPresenter)Mvx.Resolve<IMvxViewPresenter>());
        }

        protected virtual void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry) { }

        /// <summary>Inline on the main thread, posted to the main looper from any other.</summary>
        private sealed class MainThreadDispatcher : IMvxMainThreadDispatcher
        {
            public bool RequestMainThreadAction(Action action)
            {
                if (Looper.MainLooper.IsCurrentThread)
                    action();
                else
                    Looper.MainLooper.Post(action);
                return true;
            }
        }

        private sealed class CurrentTopActivity : IMvxAndroidCurrentTopActivity
        {
            public Activity Activity => AndroidHost.TopActivity;
        }

        /// <summary>The activity of the app whose generic argument is the requested view model; the request rides along.</summary>
        private sealed class RequestTranslator : IMvxAndroidViewModelRequestTranslator
        {
            private readonly Assembly _app;

            public RequestTranslator(Assembly app) { _app = app; }

            public Intent GetIntentFor(MvxViewModelRequest request)
            {
                var type = _app.GetTypes().FirstOrDefault(t => !t.IsAbstract && MvxActivityHelper.ViewModelType(t) == request.ViewModelType)
                    ?? throw new InvalidOperationException("No activity shows " + request.ViewModelType.Name);
                return new Intent(Application.Context, type) { ViewModelRequest = request };
            }
        }
    }
}

namespace MvvmCross.Droid.Support.V4
{
    using Fragment = Android.Support.V4.App.Fragment;

    public class MvxFragment : Fragment, IMvxBindingContextOwner, IMvxLayoutInflaterHolder
    {
        private IMvxViewModel _viewModel;

        public MvxFragment() { BindingContext = new MvxAndroidBindingContext(null, this); }

        public IMvxBindingContext BindingContext { get; set; }

        public IMvxViewModel ViewModel
        {
            get => _viewModel;
            set
            {
                _viewModel = value;
                BindingContext.DataContext = value;
            }
        }

        public virtual string UniqueImmutableCacheTag => GetType().Name;

        LayoutInflater IMvxLayoutInflaterHolder.LayoutInflater => Activity?.LayoutInflater;

        public void EnsureBindingContextIsSet() { }

        public View BindingInflate(int resourceId, ViewGroup viewGroup) => ((IMvxAndroidBindingContext)BindingContext).BindingInflate(resourceId, viewGroup);

        public MvxFluentBindingDescriptionSet<TOwner, TSource> CreateBindingSet<TOwner, TSource>() where TOwner : class, IMvxBindingContextOwner
            => ((TOwner)(object)this).CreateBindingSet<TOwner, TSource>();

        public override void OnResume()
        {
            base.OnResume();
            ViewModel?.ViewAppeared();
        }

        public override void OnPause()
        {
            base.OnPause();
            ViewModel?.ViewDisappearing();
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            BindingContext.ClearAllBindings();
        }
    }

    public class MvxFragment<TViewModel> : MvxFragment where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }
    }
}

namespace MvvmCross.Droid.Support.V7.AppCompat
{
    public class MvxAppCompatActivity : MvxActivity
    {
    }

    public class MvxAppCompatActivity<TViewModel> : MvxAppCompatActivity where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }
    }

    public abstract class MvxAppCompatSetup : Platform.MvxAndroidSetup
    {
        protected MvxAppCompatSetup(Context applicationContext) : base(applicationContext) { }
    }
}
