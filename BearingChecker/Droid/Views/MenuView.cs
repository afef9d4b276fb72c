/*
 * Activity hosting the side menu list. Once the view model is set, it inflates the layout, tints
 * the body and attaches a MenuAdapter that holds a reference back to this activity. It then binds
 * the adapter's items one way to MenuItems. Orientation is locked to portrait while the
 * application reports the FFT view, and is otherwise left unspecified.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Droid.Views;

using BearingChecker.Core.ViewModels;
using BearingChecker.Droid.Utils;
using BearingChecker.Core.Models;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Platform;
using MvvmCross.Platform.Droid.Platform;
using Android.Graphics;

namespace BearingChecker.Droid.Views
{
    /// <summary>
    /// Orientation, keyboard and screen-size changes are handled in place through
    /// OnConfigurationChanged, so rotating does not recreate the activity.
    /// </summary>
    [Activity(Label = "MenuView", ConfigurationChanges = (ConfigChanges.Orientation | ConfigChanges.KeyboardHidden | ConfigChanges.ScreenSize), ScreenOrientation = ScreenOrientation.Sensor, Theme = "@style/AppTheme")]
    public class MenuView : MvxActivity<MenuViewModel>
    {
        private MenuAdapter _listAdapter;
        private MvxListView _listView;
        private RelativeLayout _body;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
        }

        protected override void OnViewModelSet()
        {
            SetContentView(Resource.Layout.menu_view);
            _body = FindViewById<RelativeLayout>(Resource.Id.menu_body);
            _body.SetBackgroundColor(ColorUtils.BCColorToDroidColor(DroidConstantes.DISABLE_COLOR));

            _listView = FindViewById<MvxListView>(Resource.Id.menu_list);
            _listAdapter = new MenuAdapter(this, this.BindingContext as IMvxAndroidBindingContext);
            // Set before the adapter is attached to the list, because GetView reads
            // Activity.ViewModel for every row.
            _listAdapter.Activity = this;
            _listView.Adapter = _listAdapter;

            var set = this.CreateBindingSet<MenuView, MenuViewModel>();
            set.Bind(_listAdapter).For(x => x.ItemsSource).To(x => x.MenuItems).OneWay();
            set.Apply();
            // Requires the application object to be a MainApplication.
            this.RequestedOrientation = (Application as MainApplication).IsFFTView ? ScreenOrientation.Portrait : ScreenOrientation.Unspecified;
        }

        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
        }
    }
}
