/*
 * Portrait-only activity for the onboarding view model; once the view model is set, it inflates
 * its layout and keeps a reference to the layout's main image.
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
    [Activity(Label = "OnboardingView", Theme = "@style/AppTheme", ScreenOrientation = ScreenOrientation.Portrait)]
    public class OnboardingView : MvxActivity<OnboardingViewModel>
    {
        private ImageView mainImageView;

        public OnboardingViewModel VM => ViewModel;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
        }

        /// <summary>
        /// The layout is set here rather than in OnCreate, after MvvmCross has attached the view
        /// model.
        /// </summary>
        protected override void OnViewModelSet()
        {
            SetContentView(Resource.Layout.onboarding_view);
            mainImageView = FindViewById<ImageView>(Resource.Id.onboardingViewImage);
        }
    }
}
