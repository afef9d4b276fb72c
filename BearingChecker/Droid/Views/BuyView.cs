/*
 * Shows the buy screen as a fragment placed in the main container's content frame and added to the
 * back stack, with its layout bound to BuyViewModel.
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
	public class BuyView : MvxFragment<BuyViewModel>
	{
	    public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);
			return this.BindingInflate(Resource.Layout.view_buy, null);
		}

		public override string UniqueImmutableCacheTag
		{
			// Cache key MvvmCross uses to tell this fragment apart from the others, so it must
			// differ from their tags.
			get { return "BuyView"; }
		}
	}
}
