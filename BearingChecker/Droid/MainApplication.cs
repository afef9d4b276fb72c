/*
 * Android application object that registers itself for every activity's lifecycle callbacks and
 * counts started minus stopped activities. A positive count means some activity is visible.
 * IsFFTView is only stored here, for other code to set and read.
 */
using System;
using Android.App;
using Android.OS;
using Android.Runtime;

namespace BearingChecker.Droid
{
    /// <summary>
    /// Counts the started activities to know whether the app is in the foreground, and keeps
    /// whether the spectrum is the fragment on show.
    /// </summary>
    [Application]
    public class MainApplication : Application, Application.IActivityLifecycleCallbacks
    {
        private int _startedActivities;

        public MainApplication(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public bool IsFFTView { get; set; }

        /// <summary>
        /// When one activity opens another, the new one starts before the old one stops, so the
        /// count goes 1, 2, 1 and never reads 0 in between.
        /// </summary>
        public bool isApplicationInForeground()
        {
            return _startedActivities > 0;
        }

        public override void OnCreate()
        {
            base.OnCreate();
            // Registered at creation, before any activity starts, so no start is missed.
            RegisterActivityLifecycleCallbacks(this);
        }

        public void OnActivityStarted(Activity activity)
        {
            _startedActivities++;
        }

        public void OnActivityStopped(Activity activity)
        {
            _startedActivities--;
        }

        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
        }

        public void OnActivityResumed(Activity activity)
        {
        }

        public void OnActivityPaused(Activity activity)
        {
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
        }

        public void OnActivityDestroyed(Activity activity)
        {
        }
    }
}
