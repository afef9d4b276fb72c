/*
 * Shows the sensor screen in the main container's content frame, inflating its layout through
 * MvvmCross so the layout's bindings attach to SensorViewModel.
 */
using Android.OS;
using Android.Views;
using BearingChecker.Core.ViewModels;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Views.Attributes;

namespace BearingChecker.Droid.Views
{
    /// <summary>
    /// Sensor screen, shown in the main container.
    /// </summary>
    [MvxFragmentPresentation(typeof(MainContainerViewModel), Resource.Id.content_frame, true)]
    public class SensorView : MvxFragment<SensorViewModel>
    {
        /// <summary>
        /// Adds nothing beyond the base call.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // No parent is passed, so the layout's root parameters are not applied against a
            // container.
            return this.BindingInflate(Resource.Layout.sensor_view, null);
        }

        /// <summary>
        /// Each view here returns its own class name, which keeps the tags distinct.
        /// </summary>
        public override string UniqueImmutableCacheTag => "SensorView";

    }
}
