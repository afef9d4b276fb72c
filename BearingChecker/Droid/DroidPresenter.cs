using System;
using System.Reflection;
using Android.Support.V4.App;
using BearingChecker.Core.Contracts;
using BearingChecker.Core.Services;
using BearingChecker.Core.ViewModels;
using BearingChecker.Droid.Contracts;
using BearingChecker.Droid.Views;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Droid.Views;
using MvvmCross.Droid.Views.Attributes;
using MvvmCross.Platform;
using MvvmCross.Platform.Droid.Platform;

namespace BearingChecker.Droid
{
    /// <summary>
    /// Shows fragment view models in the registered container's frame and the others as
    /// activities. A fragment asked for while the container is stopped is shown when it restarts.
    /// </summary>
    public class DroidPresenter : IMvxAndroidViewPresenter, ICurrentViewModelPresenter
    {
        private readonly IFragmentTypeLookup _fragmentTypeLookup;
        private MvxAppCompatActivity _container;
        private MvxFragment _pendingFragment;
        private bool _closePending;

        public DroidPresenter(IFragmentTypeLookup pFragmentTypeLookup)
        {
            _fragmentTypeLookup = pFragmentTypeLookup;
        }

        public IMvxViewModel CurrentViewModel { get; private set; }

        public IMvxViewModel CurrentSubViewModel { get; private set; }

        /// <summary>
        /// The activity whose frame shows the fragments.
        /// </summary>
        public MvxAppCompatActivity Container => _container;

        private FragmentManager FragmentManager => _container.SupportFragmentManager;

        public void RegisterFragmentManager(MvxAppCompatActivity pActivity)
        {
            _container = pActivity;
        }

        public void Show(MvxViewModelRequest request)
        {
            var viewModel = ((MvxViewModelInstanceRequest)request).ViewModelInstance;
            Type fragmentType;
            if (_fragmentTypeLookup.TryGetFragmentType(request.ViewModelType, out fragmentType))
            {
                var fragment = (MvxFragment)Activator.CreateInstance(fragmentType);
                fragment.ViewModel = viewModel;
                CurrentSubViewModel = viewModel;
                _pendingFragment = fragment;
                if (!FragmentManager.IsStateSaved)
                    ReloadFragment();
            }
            else
            {
                if (!(viewModel is IModalViewModel))
                    CurrentViewModel = viewModel;
                var intent = Mvx.Resolve<IMvxAndroidViewModelRequestTranslator>().GetIntentFor(request);
                Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity.StartActivity(intent);
            }
        }

        /// <summary>
        /// An activity's view model finishes its activity; a fragment's pops it from the frame.
        /// </summary>
        public void Close(IMvxViewModel viewModel)
        {
            var activity = Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
            if (viewModel == CurrentSubViewModel)
            {
                _closePending = true;
                if (!FragmentManager.IsStateSaved)
                    CloseFragment();
            }
            else if (activity is IMvxAndroidView view && view.ViewModel == viewModel)
            {
                activity.Finish();
            }
        }

        /// <summary>
        /// Places the fragment waiting to be shown in the container's frame.
        /// </summary>
        public void ReloadFragment()
        {
            var fragment = _pendingFragment;
            if (fragment == null)
                return;
            _pendingFragment = null;

            var attribute = fragment.GetType().GetCustomAttribute<MvxFragmentPresentationAttribute>();
            var transaction = FragmentManager.BeginTransaction();
            transaction.Replace(attribute.FragmentContentId, fragment, fragment.UniqueImmutableCacheTag);
            if (attribute.AddToBackStack)
                transaction.AddToBackStack(fragment.UniqueImmutableCacheTag);
            transaction.Commit();

            // The spectrum turns itself to landscape; every other screen is shown in portrait.
            ((MainApplication)_container.Application).IsFFTView = fragment is FFTView;
            if (!(fragment is FFTView))
                Mvx.Resolve<IDeviceService>().SetPortraitMode();
            (_container as IActionBarManager)?.UpdateActionBarStyle(fragment);
            (_container as IActionBarManager)?.UpdateAudioButton(fragment);
        }

        /// <summary>
        /// Pops the fragment whose view model asked to close.
        /// </summary>
        public void CloseFragment()
        {
            if (!_closePending)
                return;
            _closePending = false;
            FragmentManager.PopBackStackImmediate();
            CurrentSubViewModel = GetCurrentFragment()?.ViewModel;
        }

        public MvxFragment GetCurrentFragment()
        {
            return FragmentManager.FindFragmentById(Resource.Id.content_frame) as MvxFragment;
        }
    }
}
