/*
 * Declares how a view restyles the action bar and its audio button, either from a fragment or from
 * a measurement mode.
 */
using BearingChecker.Core.Models;
using BearingChecker.Droid.Views;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platform.Platform;

namespace BearingChecker.Droid.Contracts
{
    public interface IActionBarManager
    {
        void UpdateActionBarStyle(MvxFragment pFragment);
        void UpdateAudioButton(MvxFragment pFragment);
        void UpdateAudioButtonForState(BCMeasurementMode pState);
    }
}
