/*
 * Activity for the bearing reference search screen, fixed to portrait, whose layout is set once
 * MvvmCross has attached BearingRefSearchViewModel.
 */
using MvvmCross.Droid.Views;
using Android.App;

using BearingChecker.Core.ViewModels;
using Android.Content.PM;

namespace BearingChecker.Droid.Views
{
    [Activity(Label = "BearingRefSearchView", Theme = "@style/AppTheme", ScreenOrientation = ScreenOrientation.Portrait)]
    public class BearingRefSearchView : MvxActivity<BearingRefSearchViewModel>
    {
        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);
        }

        protected override void OnViewModelSet()
        {
            // Set here, after the view model is attached, so the layout's bindings have a data
            // context.
            SetContentView(Resource.Layout.view_bearing_ref_search);
        }
    }
}
