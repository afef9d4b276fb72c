/*
 * Hosts the bearing reference detail screen as a fragment in the main container's content frame,
 * inflating its layout with MvvmCross bindings against BearingRefDetailViewModel.
 */
using Android.App;
using Android.OS;

using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Views.Attributes;

using BearingChecker.Core.Contracts;
using BearingChecker.Core.ViewModels;

namespace BearingChecker.Droid.Views
{
	[MvxFragmentPresentationAttribute(typeof(MainContainerViewModel), Resource.Id.content_frame, true)]
	public class BearingRefDetailView : MvxFragment<BearingRefDetailViewModel>, IBlackBurgerMenu
	{
	    public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);
			// The base result is not returned; BindingInflate builds the bound view with no parent
			// root, and that view is what the fragment shows.
			return this.BindingInflate(Resource.Layout.view_bearing_ref_detail, null);
		}

		public override string UniqueImmutableCacheTag
		{
			get { return "BearingRefDetail"; }
		}
	}
}
