/*
 * Calls each Droid value converter as a binding does and checks what it gives for each input,
 * including fallbacks for values outside the expected range. Forward conversions turn alarm
 * states, flags, numbers, menu icons and step indexes into colours, visibilities, text, drawables
 * and picture names; backward ones turn the settings screen's buttons into a unit or a speed
 * category. A last check asks the lookup built on Setup's assembly for the fragment type of each
 * view model.
 */
using System;
using System.Globalization;
using Android.Graphics;
using Android.Views;
using BearingChecker.Core.Models;
using BearingChecker.Core.ViewModels;
using BearingChecker.Droid;
using BearingChecker.Droid.ValueConverters;
using BearingChecker.Droid.ValueConverters.Settings;
using BearingChecker.Droid.Views;
using MvvmCross.Platform.Converters;
using Xunit;
using static BearingChecker.Core.WlsCore.Measurement;

namespace BearingChecker.Tests
{
    // The Droid value converters, called as a binding calls them; the converters that read
    // pictures from the resources are seen on the screens of AppScreenTests.
    public class DroidConverterTests
    {
        /// <summary>
        /// Target type and culture are fixed, so results don't depend on the machine's locale.
        /// </summary>
        private static object Convert(IMvxValueConverter pConverter, object pValue, object pParameter = null)
            => pConverter.Convert(pValue, typeof(object), pParameter, CultureInfo.InvariantCulture);

        private static object ConvertBack(IMvxValueConverter pConverter, object pValue, object pParameter = null)
            => pConverter.ConvertBack(pValue, typeof(object), pParameter, CultureInfo.InvariantCulture);

        [Theory]
        [InlineData(AlarmState.Good, "#04AD58", "#04AD58", "#FFFFFF")]
        [InlineData(AlarmState.Medium, "#EEB816", "#EEB816", "#FFFFFF")]
        [InlineData(AlarmState.Alert, "#E31837", "#E31837", "#FFFFFF")]
        [InlineData(AlarmState.None, "#464C59", "#00464C59", "#808080")]
        public void AlarmStates_GiveTheirColours(AlarmState pState, string pCell, string pIndicator, string pText)
        {
            // For None, the cell and the indicator share the grey, the indicator with a zero
            // alpha, and the text turns grey; every other state has white text.
            Assert.Equal(pCell, Convert(new DroidAlarmStateColorValueConverter(), pState).ToString());
            Assert.Equal(pIndicator, Convert(new DroidIndicatorColorValueConverter(), pState).ToString());
            Assert.Equal(pText, Convert(new DroidResultTextColorValueConverter(), pState).ToString());
        }

        [Theory]
        [InlineData(true, null, ViewStates.Gone)]
        [InlineData(false, null, ViewStates.Visible)]
        [InlineData(true, "Reverse", ViewStates.Visible)]
        [InlineData(false, "Reverse", ViewStates.Gone)]
        public void BoolToVisibility_HidesOnTrueUnlessReversed(bool pValue, string pParameter, ViewStates pExpected)
        {
            // With Reverse the mapping flips: false hides and true shows.
            Assert.Equal(pExpected, Convert(new DroidBoolToVisibilityValueConverter(), pValue, pParameter));
        }

        [Fact]
        public void TextConverters_FormatTheirValues()
        {
            // Info cells show two decimals, so 3.5 reads 3.50; the main legend passes its text
            // through, empty or not.
            Assert.Equal("3.50", Convert(new DroidInfoCellValueConverter(), 3.5f));
            Assert.Equal("", Convert(new DroidMainLegendValueConverter(), "").ToString());
            Assert.Equal("12 mm/s - Z", Convert(new DroidMainLegendValueConverter(), "12 mm/s - Z").ToString());
            Assert.Equal("Alone", Convert(new DroidMainLegendValueConverter(), "Alone").ToString());
            // For -1 the rotation converter gives the parameter alone; for a speed it adds a line
            // with two decimals, so 24.666 becomes 24.67 Hz.
            Assert.Equal("Shaft speed", Convert(new DroidRotationValueToStringValueConverter(), -1f, "Shaft speed").ToString());
            Assert.Equal("Shaft speed\n24.67 Hz", Convert(new DroidRotationValueToStringValueConverter(), 24.666f, "Shaft speed").ToString());
        }

        [Theory]
        [InlineData(MenuIcon.Home, Resource.Drawable.menu_installation)]
        [InlineData(MenuIcon.Bearing, Resource.Drawable.menu_bearing)]
        [InlineData(MenuIcon.Chart, Resource.Drawable.menu_historic)]
        [InlineData(MenuIcon.Screenshot, Resource.Drawable.menu_file_explorer)]
        [InlineData(MenuIcon.SensorInfo, Resource.Drawable.menu_antenna)]
        [InlineData(MenuIcon.Buy, Resource.Drawable.menu_update)]
        [InlineData(MenuIcon.Settings, Resource.Drawable.menu_settings)]
        [InlineData(MenuIcon.About, Resource.Drawable.menu_help)]
        [InlineData((MenuIcon)99, Resource.Drawable.menu_antenna)]
        public void MenuIcons_GiveTheirDrawables(MenuIcon pIcon, int pDrawable)
        {
            // An icon outside the enum, 99 here, falls back to the antenna drawable that
            // SensorInfo also uses.
            Assert.Equal(pDrawable, Convert(new DroidMenuIconValueConverter(), pIcon));
        }

        [Fact]
        public void MenuItemState_DimsADisabledItem()
        {
            // A disabled item is drawn at 0.4 alpha, an enabled one fully opaque.
            Assert.Equal(0.4f, Convert(new DroidMenuItemStateValueConverter(), false));
            Assert.Equal(1f, Convert(new DroidMenuItemStateValueConverter(), true));
        }

        [Theory]
        [InlineData(0, "onboarding_step_one", "update_step1_preview", ViewStates.Invisible)]
        [InlineData(1, "onboarding_step_two", "update_step2_preview", ViewStates.Invisible)]
        [InlineData(2, "onboarding_step_three", "update_step3_preview", ViewStates.Invisible)]
        [InlineData(3, "onboarding_step_four", "update_step4_preview", ViewStates.Invisible)]
        [InlineData(4, "onboarding_step_five", "update_step1_preview", ViewStates.Invisible)]
        [InlineData(5, "onboarding_step_six", "update_step1_preview", ViewStates.Invisible)]
        [InlineData(6, "onboarding_step_seven", "update_step1_preview", ViewStates.Invisible)]
        [InlineData(7, "onboarding_step_eight", "update_step1_preview", ViewStates.Visible)]
        [InlineData(8, "onboarding_step_one", "update_step1_preview", ViewStates.Invisible)]
        public void Steps_GiveTheirPictures_AndShowDontShowAgainOnTheLast(int pStep, string pOnboarding, string pUpdate, ViewStates pShowAgain)
        {
            // Onboarding steps 0 to 7 give their own pictures and 8 wraps to the first; the update
            // guide has pictures for steps 0 to 3 and uses the first for any other; the
            // don't-show-again control is visible only on step 7.
            Assert.Equal(pOnboarding, Convert(new DroidOnboardingStepImageValueConverter(), pStep));
            Assert.Equal(pUpdate, Convert(new DroidUpdateStepValueConverter(), pStep));
            Assert.Equal(pShowAgain, Convert(new DroidOnboardingShowAgainValueConverter(), pStep));
        }

        [Fact]
        public void UnitConverters_MapTheButtonsToTheUnit()
        {
            var metric = new DroidUnitMetricValueConverter();
            // Metric maps to 0 and Imperial to 1; backwards only 1 gives Imperial, so 5 falls back
            // to Metric.
            Assert.Equal(0, Convert(metric, UnitType.Metric));
            Assert.Equal(1, Convert(metric, UnitType.Imperial));
            Assert.Equal(UnitType.Metric, ConvertBack(metric, 0));
            Assert.Equal(UnitType.Imperial, ConvertBack(metric, 1));
            Assert.Equal(UnitType.Metric, ConvertBack(metric, 5));

            var buttons = new DroidSettingsUnitValueConverter();
            // The button index comes as a long parameter, 0 for metric and 1 for imperial, and a
            // button is checked when the unit matches it.
            Assert.Equal(true, Convert(buttons, UnitType.Metric, 0L));
            Assert.Equal(false, Convert(buttons, UnitType.Metric, 1L));
            // Unchecking a button selects the other unit: unchecked 0 gives Imperial, unchecked 1
            // gives Metric.
            Assert.Equal(UnitType.Imperial, ConvertBack(buttons, false, 0L));
            Assert.Equal(UnitType.Imperial, ConvertBack(buttons, true, 1L));
            Assert.Equal(UnitType.Metric, ConvertBack(buttons, false, 1L));
        }

        [Theory]
        [InlineData(0L, SpeedCategory.High, SpeedCategory.Medium)]
        [InlineData(1L, SpeedCategory.Medium, SpeedCategory.High)]
        [InlineData(2L, SpeedCategory.Low, SpeedCategory.High)]
        public void SpeedButtons_CheckTheirCategory_AndFallBackWhenUnchecked(long pButton, SpeedCategory pCategory, SpeedCategory pUnchecked)
        {
            var converter = new DroidSettingsRPMValueConverter();
            // Buttons 0, 1 and 2 stand for High, Medium and Low; unchecking 0 falls back to
            // Medium, unchecking 1 or 2 falls back to High.
            Assert.Equal(true, Convert(converter, pCategory, pButton));
            Assert.Equal(false, Convert(converter, pUnchecked, pButton));
            Assert.Equal(pCategory, ConvertBack(converter, true, pButton));
            Assert.Equal(pUnchecked, ConvertBack(converter, false, pButton));
        }

        [Theory]
        [InlineData(typeof(MainViewModel), typeof(MainView))]
        [InlineData(typeof(FFTViewModel), typeof(FFTView))]
        [InlineData(typeof(SensorViewModel), typeof(SensorView))]
        [InlineData(typeof(DeviceSettingViewModel), typeof(DeviceSettingView))]
        [InlineData(typeof(InfoViewModel), typeof(InfoView))]
        [InlineData(typeof(BuyViewModel), typeof(BuyView))]
        [InlineData(typeof(BearingRefDetailViewModel), typeof(BearingRefDetailView))]
        [InlineData(typeof(MenuViewModel), null)]
        [InlineData(typeof(OnboardingViewModel), null)]
        [InlineData(typeof(UpdateViewModel), null)]
        [InlineData(typeof(BearingRefSearchViewModel), null)]
        [InlineData(typeof(MainContainerViewModel), null)]
        public void FragmentLookup_MapsEachFragmentViewModel_AndLeavesActivitiesOut(Type pViewModel, Type pFragment)
        {
            Type fragment;
            // For a view model with no fragment, TryGetFragmentType returns false and leaves the
            // out value null.
            Assert.Equal(pFragment != null, new FragmentTypeLookup(typeof(Setup).Assembly).TryGetFragmentType(pViewModel, out fragment));
            Assert.Equal(pFragment, fragment);
        }
    }
}
