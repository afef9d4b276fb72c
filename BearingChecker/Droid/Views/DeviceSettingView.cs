/*
 * A settings fragment, shown in the main container's content frame, that inflates a bound layout
 * and then wires its toggle buttons by hand. The three degaussing buttons each write one
 * DefaultFactorType to the view model. The two unit buttons only relabel the power buttons in kW
 * or hp, based on the view model's current unit. Power labels are set once after the view exists
 * and again on every unit click. The unit click handlers are removed again in OnDestroy.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using BearingChecker.Core.Models;
using BearingChecker.Core.ViewModels;
using static BearingChecker.Core.WlsCore.Measurement;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Views.Attributes;
using System;

namespace BearingChecker.Droid.Views
{
    [MvxFragmentPresentation(typeof(MainContainerViewModel), Resource.Id.content_frame, true)]
    public class DeviceSettingView : MvxFragment<DeviceSettingViewModel>
    {
        private ToggleButton offButton;
        private ToggleButton onButton;
        private ToggleButton edButton;
        private ToggleButton metricButton;
        private ToggleButton imperialButton;
        private ToggleButton minPowerButton;
        private ToggleButton maxPowerButton;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // Inflating through the MvvmCross binding context attaches the layout's bindings to
            // this fragment's view model.
            return this.BindingInflate(Resource.Layout.device_setting_view, null);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            minPowerButton = view.FindViewById<ToggleButton>(Resource.Id.min_power_button);
            maxPowerButton = view.FindViewById<ToggleButton>(Resource.Id.max_power_button);

            metricButton = view.FindViewById<ToggleButton>(Resource.Id.unit_1_button);
            metricButton.Click += UnitButton_Click;

            imperialButton = view.FindViewById<ToggleButton>(Resource.Id.unit_2_button);
            imperialButton.Click += UnitButton_Click;

            offButton = view.FindViewById<ToggleButton>(Resource.Id.deg_off_button);
            offButton.Click += (sender, e) =>
            {
                // The click has already switched the checked state, and Toggle switches it back,
                // so a tap by itself leaves the button as it was before DefaultFactor is assigned.
                var button = sender as ToggleButton;
                if (button != null)
                {
                    button.Toggle();
                }
                // Each degaussing button sets exactly one DefaultFactorType value: None, Standard or
                // EDF.
                ViewModel.DefaultFactor = DefaultFactorType.None;
            };
            onButton = view.FindViewById<ToggleButton>(Resource.Id.deg_on_button);
            onButton.Click += (sender, e) =>
            {
                var button = sender as ToggleButton;
                if (button != null)
                {
                    button.Toggle();
                }
                ViewModel.DefaultFactor = DefaultFactorType.Standard;
            };
            edButton = view.FindViewById<ToggleButton>(Resource.Id.deg_ed_button);
            edButton.Click += (sender, e) =>
            {
                var button = sender as ToggleButton;
                if (button != null)
                {
                    button.Toggle();
                }
                ViewModel.DefaultFactor = DefaultFactorType.EDF;
            };

            // Gives the power buttons their first labels, before any unit button has been clicked.
            this.UpdatePowerButton();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Expects OnViewCreated to have run, because the unit button fields are only assigned
            // there.
            this.metricButton.Click -= UnitButton_Click;
            this.imperialButton.Click -= UnitButton_Click;
        }

        /// <summary>
        /// Fixed tag under which MvvmCross caches this fragment.
        /// </summary>
        public override string UniqueImmutableCacheTag => "DeviceSettingView";

        private void UnitButton_Click(object sender, EventArgs e)
        {
            this.UpdatePowerButton();
        }

        /// <summary>
        /// A Metric unit gives "&lt; 300 kW" and "&gt; 300 kW", and any other unit gives "&lt; 402
        /// hp" and "&gt; 402 hp". Nothing changes while ViewModel is null.
        /// </summary>
        private void UpdatePowerButton()
        {
            var vm = ViewModel;
            if (vm != null)
            {
                var maxPowerText = vm.Setting.Unit == UnitType.Metric ? "> 300 kW" : "> 402 hp";

                var minPowerText = vm.Setting.Unit == UnitType.Metric ? "< 300 kW" : "< 402 hp";

                // TextOn and TextOff get the same text, so the label reads the same whether the
                // button is checked or not.
                minPowerButton.TextOn = minPowerText;
                minPowerButton.TextOff = minPowerText;
                // Changing TextOn or TextOff does not redraw a ToggleButton's shown text, but
                // setting Checked does, so assigning Checked its own value shows the new label
                // without changing state.
                minPowerButton.Checked = minPowerButton.Checked;

                maxPowerButton.TextOn = maxPowerText;
                maxPowerButton.TextOff = maxPowerText;
                maxPowerButton.Checked = maxPowerButton.Checked;
            }
        }
    }
}
