/*
 * Portrait-only activity for the update view model; once the view model is set, it inflates its
 * layout and holds the layout's main image view.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views.InputMethods;
using Android.Widget;

using BearingChecker.Core.ViewModels;
using MvvmCross.Droid.Views;

namespace BearingChecker.Droid.Views
{
    [Activity(Label = "UpdateView", Theme = "@style/AppTheme", ScreenOrientation = ScreenOrientation.Portrait)]
    public class UpdateView : MvxActivity<UpdateViewModel>
    {
        private ImageView mainImageView;

        public UpdateViewModel VM => ViewModel;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
        }

        /// <summary>
        /// Runs after MvvmCross attaches the view model, which is why the layout is set here and
        /// not in OnCreate.
        /// </summary>
        protected override void OnViewModelSet()
        {
            SetContentView(Resource.Layout.update_view);
            mainImageView = FindViewById<ImageView>(Resource.Id.updateViewImage);
        }
    }
}
