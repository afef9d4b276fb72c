/*
 * Implements IDialogService with Android dialogs and posts every action to the main looper, so
 * callers on any thread can use it. Each action picks its activity through TopActivity only when
 * it runs. The two progress dialogs are kept in fields so that the matching Hide call can dismiss
 * the last one shown.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Widget;
using BearingChecker.Core.Services;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.Droid.Platform;

namespace BearingChecker.Droid.Services
{
    /// <summary>
    /// Dialogs, loading messages and links, shown on the UI thread of TopActivity: the current top
    /// activity, unless it is closing; then the one a view set, or the one that shows the screens.
    /// </summary>
    public class DroidDialogService : IDialogService
    {
        private Activity _topActivity;
        private ProgressDialog _loadingDialog;
        private ProgressDialog _loadingOverlay;

        public Activity TopActivity
        {
            get
            {
                var activity = Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
                if (activity.IsFinishing)
                    return _topActivity ?? ((DroidPresenter)Mvx.Resolve<IMvxAndroidViewPresenter>()).Container;
                return activity;
            }
            set { _topActivity = value; }
        }

        /// <summary>
        /// Queued on the main looper, so an activity closed just before is seen as closing.
        /// </summary>
        private void OnUiThread(Action<Activity> pAction)
        {
            // Posting also keeps the order: a Hide called right after a Show runs after the dialog
            // exists, so it is dismissed.
            new Handler(Looper.MainLooper).Post(() => pAction(TopActivity));
        }

        public void ShowModal(string pTitle, string pMessage = "")
        {
            // OK has an empty handler; the dialog closes itself.
            OnUiThread(activity => new AlertDialog.Builder(activity)
                .SetTitle(pTitle)
                .SetMessage(pMessage)
                .SetPositiveButton("OK", (sender, e) => { })
                .Show());
        }

        public void ShowModalYesNo(Action<bool> pCallBack, string pTitle, string pMessage = "")
        {
            OnUiThread(activity => new AlertDialog.Builder(activity)
                .SetTitle(pTitle)
                .SetMessage(pMessage)
                .SetPositiveButton("Yes", (sender, e) => pCallBack(true))
                .SetNegativeButton("No", (sender, e) => pCallBack(false))
                .Show());
        }

        public void ShowLoadingMessage(string pTitle, string pMessage = "")
        {
            // Indeterminate progress dialog; a second Show replaces the stored reference, so Hide
            // then dismisses only the newer one.
            OnUiThread(activity => _loadingDialog = ProgressDialog.Show(activity, pTitle, pMessage, true));
        }

        public void HideLoadingMessage()
        {
            // Does nothing when no loading message has been shown.
            OnUiThread(activity => _loadingDialog?.Dismiss());
        }

        public void ShowLoadingOverlay(string pText)
        {
            // Same as the loading message but with no title, tracked in its own field so each can
            // be hidden on its own.
            OnUiThread(activity => _loadingOverlay = ProgressDialog.Show(activity, "", pText, true));
        }

        public void HideLoadingOverlay()
        {
            OnUiThread(activity => _loadingOverlay?.Dismiss());
        }

        public void ShowInputModal(string pTitle, string pMessage, string pPlaceholder, string pDefaultFieldValue, Action<string> pCallBack, CoreKeyboardType pType)
        {
            OnUiThread(activity => ShowInput(activity, pTitle, pMessage, pPlaceholder, pDefaultFieldValue, pCallBack, InputTypeFor(pType)));
        }

        public void ShowPasswordModal(Action<string> pCallBack, CoreKeyboardType pType)
        {
            // The text or number class plus the password variation, which masks the characters.
            OnUiThread(activity => ShowInput(activity, "Password", "", "", "", pCallBack, InputTypeFor(pType) | InputTypes.TextVariationPassword));
        }

        private static void ShowInput(Activity pActivity, string pTitle, string pMessage, string pPlaceholder, string pValue, Action<string> pCallBack, InputTypes pInputType)
        {
            // The field is filled with the default value and shows the placeholder as a hint only
            // while empty.
            var field = new EditText(pActivity) { Hint = pPlaceholder, Text = pValue, InputType = pInputType };
            // OK hands the field's text to the callback; Cancel calls nothing, so the caller gets
            // no answer.
            new AlertDialog.Builder(pActivity)
                .SetTitle(pTitle)
                .SetMessage(pMessage)
                .SetView(field)
                .SetPositiveButton("OK", (sender, e) => pCallBack(field.Text))
                .SetNegativeButton("Cancel", (sender, e) => { })
                .Show();
        }

        private static InputTypes InputTypeFor(CoreKeyboardType pType)
        {
            // Numeric gets the number class; every other keyboard type gets plain text.
            return pType == CoreKeyboardType.Numeric ? InputTypes.ClassNumber : InputTypes.ClassText;
        }

        public void ShowShare(List<object> pObjs)
        {
            var intent = new Intent(Intent.ActionSend);
            intent.SetType("text/plain");
            // Each object is turned into a string with ToString and joined one per line; the
            // chooser gets an empty title.
            intent.PutExtra(Intent.ExtraText, string.Join("\n", pObjs));
            OnUiThread(activity => activity.StartActivity(Intent.CreateChooser(intent, "")));
        }

        public void ShowWebBrowser(string pUrl)
        {
            // The URL is handed to whichever app handles viewing it.
            OnUiThread(activity => activity.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(pUrl))));
        }
    }
}
