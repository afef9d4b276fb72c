/*
 * A single activity hosts the app's fragments and manages its toolbar. On create it registers with
 * the DroidPresenter, builds the toolbar, launches the first fragment and checks permissions.
 * While the activity is visible, device and audio-buffer events update fields that
 * OnCreateOptionsMenu reads whenever the menu is rebuilt through InvalidateOptionsMenu. The right
 * toolbar item toggles audio playback and shows only on the main fragment, on API 21 or later,
 * while the device is in measurement mode. Event handlers post their work to the main looper so
 * menu changes run on the UI thread.
 */
using Android.App;
using Android.Widget;
using Android.OS;
using MvvmCross.Droid.Support.V7.AppCompat;
using BearingChecker.Core.ViewModels;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;
using BearingChecker.Core.Contracts;
using MvvmCross.Droid.Support.V4;
using Android.Support.V4.Content;
using Android.Support.V4.Graphics.Drawable;
using Android.Graphics;
using MvvmCross.Droid.Views.Attributes;
using Android.Views;
using Android.Content;
using BearingChecker.Droid.Contracts;
using BearingChecker.Core.Services;
using Android.Content.PM;
using BearingChecker.Core.AudioBuffer;
using BearingChecker.Core.Managers;
using BearingChecker.Core.Models;
using Android.Util;
using Xamarians.CropImage.Droid;

namespace BearingChecker.Droid.Views
{
    /// <summary>
    /// The listed configuration changes, rotation among them, are handled without recreating the
    /// activity, so the registered fragment manager and handlers stay in place.
    /// </summary>
    [MvxActivityPresentation]
    [Activity(Label = "MainContainerView", Theme="@style/AppTheme", 
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.KeyboardHidden | ConfigChanges.KeyboardHidden)]
    public class MainContainerView : MvxAppCompatActivity<MainContainerViewModel>, IActionBarManager
    {
        /// <summary>
        /// True while MainView is the current fragment, the only case where the right item can stay
        /// in the menu.
        /// </summary>
        private bool _isMainFragment;
        /// <summary>
        /// Set when the current fragment implements IWhiteBurgerMenu; it chooses white icons over
        /// black ones.
        /// </summary>
        private bool _isWhiteTint;
        /// <summary>
        /// False when the measurement mode is None; it enables or disables the audio item and sets
        /// its tint.
        /// </summary>
        private bool _audioEnable;
        /// <summary>
        /// The last state reported by the audio buffer; Play shows the pause icon and any other
        /// state shows the play icon.
        /// </summary>
        private AudioState _audioState = AudioState.Stop;

        #region Properties

        /// <summary>
        /// The body container of the layout, looked up in SetupUI.
        /// </summary>
        public RelativeLayout mRootBody { get; set; }

        #endregion

        #region Methods

        #region Overrided

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // The cast requires the registered presenter to be a DroidPresenter; any other type
            // throws InvalidCastException.
            DroidPresenter presenter = (DroidPresenter)Mvx.Resolve<IMvxAndroidViewPresenter>();
            presenter.RegisterFragmentManager(this);

            // SetupUI looks up the toolbar and body in the layout set by OnViewModelSet.
            SetupUI();
            CropImageServiceAndroid.Initialize(this);

            // The first fragment is launched only after the presenter holds this activity's
            // fragment manager.
            ViewModel.LaunchFirstFragment();

            var deviceService = Mvx.Resolve<IDeviceService>();
            deviceService.CheckPermissions(false);
        }

        protected override void OnViewModelSet()
        {
            SetContentView(Resource.Layout.MainContainerView);
        }

        protected override void OnRestart()
        {
            base.OnRestart();

            DroidPresenter presenter = (DroidPresenter)Mvx.Resolve<IMvxAndroidViewPresenter>();
            // On return from the stopped state, the presenter reloads its current fragment.
            presenter.ReloadFragment();
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Handlers are attached on resume and removed on stop, so the toolbar only reacts
            // while the screen is visible. A resume without a stop first removes the ones attached.
            DeviceManager.Instance.Device.StatusChanged -= Device_StatusChanged;
            DeviceManager.Instance.Device.StatusChanged += Device_StatusChanged;
            Mvx.Resolve<IAudioBuffer>().OnAudioStateChanged -= Handle_OnAudioStateChanged;
            Mvx.Resolve<IAudioBuffer>().OnAudioStateChanged += Handle_OnAudioStateChanged;
            DeviceManager.Instance.Device.MeasurementModeChanged -= Device_MeasurementModeChanged;
            DeviceManager.Instance.Device.MeasurementModeChanged += Device_MeasurementModeChanged;

            DroidPresenter presenter = (DroidPresenter)Mvx.Resolve<IMvxAndroidViewPresenter>();
            presenter.CloseFragment();

            // The audio item starts disabled until a measurement mode event enables it.
            UpdateAudioButtonForState(BCMeasurementMode.None);
        }

        protected override void OnStop()
        {
            base.OnStop();

            // The audio handler is always removed. The device handlers are removed only when a
            // device exists, because removing them requires a non-null device.
            Mvx.Resolve<IAudioBuffer>().OnAudioStateChanged -= Handle_OnAudioStateChanged;

            if(DeviceManager.Instance.Device != null)
            {
                DeviceManager.Instance.Device.StatusChanged -= Device_StatusChanged;
                DeviceManager.Instance.Device.MeasurementModeChanged -= Device_MeasurementModeChanged;
            }

            var mainApplication = Application as MainApplication;
            // Measurement stops only when MainApplication reports the app is out of the
            // foreground, not when another of its own activities covers this one.
            if (mainApplication != null && !mainApplication.isApplicationInForeground())
            {
                DeviceManager.Instance.Device.StopMeasurement(true);
            }

            // The accelerometer stops on every OnStop, whatever the foreground state.
            Mvx.Resolve<Core.Accelerometer.IAccelerometer>().StopAccelerometer();
        }
                
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.Main_Menu, menu);

            // If MainView is current on API 21 or later but no device exists, none of the branches
            // below run and the item keeps its inflated icon.
            if (!_isMainFragment)
            {
                menu.RemoveItem(Resource.Id.ActionBar_RightItem);

            }
            else if ((int)Build.VERSION.SdkInt >= 21)
            {
                if (DeviceManager.Instance.Device != null)
                {
                    if (DeviceManager.Instance.Device.Mode == BCDeviceMode.Measurement)
                    {
                        Log.Info("DD", $"Reconstruct icons , audio playing : {_audioState == AudioState.Play}");

                        var actionBarRightButton = menu.FindItem(Resource.Id.ActionBar_RightItem);
                        int iconId = _audioState == AudioState.Play ? Resource.Drawable.ic_pause : Resource.Drawable.ic_play;
                        var iconPlay = ContextCompat.GetDrawable(global::Android.App.Application.Context, iconId);
                        iconPlay = DrawableCompat.Wrap(iconPlay);
                        DrawableCompat.SetTint(iconPlay, _isWhiteTint ? Color.White : Color.Black);
                        actionBarRightButton.SetIcon(iconPlay);

                        // The second tint overrides the first, so the final color is white when
                        // audio is enabled and gray when it is not, matching the enabled flag.
                        iconPlay = DrawableCompat.Wrap(iconPlay);
                        DrawableCompat.SetTint(iconPlay, _audioEnable ? Color.White : Color.Gray);
                        actionBarRightButton.SetIcon(iconPlay);
                        actionBarRightButton.SetEnabled(_audioEnable);
                    }
                    else
                    {
                        menu.RemoveItem(Resource.Id.ActionBar_RightItem);
                    }
                }
            }
            else
            {
                menu.RemoveItem(Resource.Id.ActionBar_RightItem);
            }

            // The burger icon is tinted again on each rebuild so it follows _isWhiteTint after a
            // fragment change.
            var iconApp = ContextCompat.GetDrawable(global::Android.App.Application.Context, Resource.Drawable.burger_icon);
            iconApp = DrawableCompat.Wrap(iconApp);

            DrawableCompat.SetTint(iconApp, _isWhiteTint ? Color.White : Color.Black);
            SupportActionBar.SetHomeAsUpIndicator(iconApp);

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // The home button opens the burger menu rather than navigating up.
                case Android.Resource.Id.Home:
                    ViewModel.OpenMenuBurgerActionCommand.Execute();
                    break;
                case Resource.Id.ActionBar_RightItem:

                    var buffer = Mvx.Resolve<IAudioBuffer>();
                    // Play is not awaited; its task keeps running the buffer's loop until playback
                    // stops.
                    if(buffer.IsPlaying)
                        buffer.Stop();
                    else
                        buffer.Play();

                    break;

                default:
                    return base.OnOptionsItemSelected(item);
            }

            return true;
        }

        public override void OnBackPressed()
        {
            DroidPresenter presenter = (DroidPresenter)Mvx.Resolve<IMvxAndroidViewPresenter>();

            // With no presenter or no current fragment, the back press is consumed and nothing
            // happens.
            if (presenter == null || presenter.GetCurrentFragment() == null)
                return;

            if (presenter.GetCurrentFragment() is MainView)
            {
                // From MainView, back opens the home screen instead of finishing the activity, so
                // the activity stays alive.
                Intent startMain = new Intent(Intent.ActionMain);
                startMain.AddCategory(Intent.CategoryHome);
                StartActivity(startMain);
            }
            else
                ViewModel.OpenMainView();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            // Also forwarded to the Permissions plugin so that its pending permission requests can
            // complete.
            Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        #endregion

        private void SetupUI()
        {
            // An empty title leaves the toolbar to the custom view.
            Title = "";
            SetSupportActionBar(FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar));
            mRootBody = FindViewById<RelativeLayout>(Resource.Id.container_view_body);
            SupportActionBar.SetHomeButtonEnabled(true);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowCustomEnabled(true);

            View view = LayoutInflater.Inflate(Resource.Layout.CustomActionBar, null);

            var param = new Android.Support.V7.Widget.Toolbar.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
            SupportActionBar.SetCustomView(view, param);
        }

        void IActionBarManager.UpdateActionBarStyle(MvxFragment pFragment)
        {
            // With white tint the view stays null, and null is what gets passed to SetCustomView
            // below.
            _isWhiteTint = pFragment is IWhiteBurgerMenu;

            View view = null;
            if (!_isWhiteTint)
                view = LayoutInflater.Inflate(Resource.Layout.CustomActionBar, null);

            // FFTView gets the custom view stretched across the toolbar; every other fragment gets
            // it wrapped and centered.
            if(!(pFragment is FFTView))
            {
                var param = new Android.Support.V7.Widget.Toolbar.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
                param.Gravity = (int)GravityFlags.CenterHorizontal;
                SupportActionBar.SetCustomView(view, param);
            }
            else
            {
                SupportActionBar.SetCustomView(view, new Android.Support.V7.Widget.Toolbar.LayoutParams(Android.Support.V7.Widget.Toolbar.LayoutParams.
                                                        MatchParent, Android.Support.V7.Widget.Toolbar.LayoutParams.MatchParent));
            }

            // We apply color
            InvalidateOptionsMenu();
        }

        public void UpdateAudioButton(MvxFragment pFragment)
        {
            // Called with the new fragment; only MainView allows the audio item.
            _isMainFragment = pFragment is MainView;
            InvalidateOptionsMenu();
        }

        public void UpdateAudioButtonForState(BCMeasurementMode pState)
        {
            _audioEnable = pState != BCMeasurementMode.None;
            InvalidateOptionsMenu();
        }

        private void Handle_OnAudioStateChanged(object sender, AudioBufferDataArgs e)
        {
            // Audio events can arrive from the buffer's Task.Run write loop, off the UI thread, so
            // the state update and menu rebuild are posted to the main looper.
            new Handler(Looper.MainLooper).Post(()=>
            {
                _audioState = e.State;
                InvalidateOptionsMenu();
            });
        }

        void Device_MeasurementModeChanged(object sender, BearingCheckerMeasurementModeArgs e)
        {
            new Handler(Looper.MainLooper).Post(()=>
            {
                Log.Info("DD","Device_MeasurementModeChanged");
                UpdateAudioButtonForState(e.State);
            });
        }

        void Device_StatusChanged(object sender, BCDeviceStatusEventArgs e)
        {
            new Handler(Looper.MainLooper).Post(()=>
            {
                // Events whose old and new status are equal do not rebuild the menu.
                if (e.NewStatus != e.OldStatus)
                {
                    Log.Info("DD","Device_StatusChanged");
                    InvalidateOptionsMenu();
                }
            });
        }

        #endregion
    }
}
