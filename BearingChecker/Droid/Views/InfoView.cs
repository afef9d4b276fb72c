/*
 * Presents the info screen as a fragment in the main container's content frame, inflating a layout
 * bound to InfoViewModel and then keeping a reference to its image view, which can only be looked
 * up once the inflated layout exists.
 */
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Support.V4.View;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Views.Attributes;
using BearingChecker.Core.Contracts;
using BearingChecker.Core.ViewModels;

namespace BearingChecker.Droid.Views
{
	[MvxFragmentPresentationAttribute(typeof(MainContainerViewModel), Resource.Id.content_frame, true)]
	public class InfoView : MvxFragment<InfoViewModel>
	{
        /// <summary>
        /// Null until OnViewCreated runs, then set from the image_info view of the inflated layout.
        /// </summary>
        private ImageView mMainImageView;

        public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		public override Android.Views.View OnCreateView(
											Android.Views.LayoutInflater inflater,
											Android.Views.ViewGroup container,
											Bundle savedInstanceState)
		{			
			base.OnCreateView(inflater, container, savedInstanceState);
            
			// With a null root the inflated view is not attached to the container here; the
			// fragment manager attaches it.
			return this.BindingInflate(Resource.Layout.view_info, null);
		}

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            mMainImageView = view.FindViewById<ImageView>(Resource.Id.image_info);
        }

        public override string UniqueImmutableCacheTag
        {
            get { return "InfoView"; }
        }
	}
}
