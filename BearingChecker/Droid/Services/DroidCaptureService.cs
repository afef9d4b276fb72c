/*
 * Draws the root view of the presenter's container activity into a bitmap on the UI thread, then
 * writes it as a PNG named by the caller.
 */
using System.IO;
using Android.Graphics;
using BearingChecker.Core.Services;
using MvvmCross.Platform;
using MvvmCross.Droid.Views;

namespace BearingChecker.Droid.Services
{
    /// <summary>
    /// Saves a PNG of the window that shows the screens in the public pictures folder.
    /// </summary>
    public class DroidCaptureService : ICaptureService
    {
        public void TakeScreenshot(string name)
        {
            var activity = ((DroidPresenter)Mvx.Resolve<IMvxAndroidViewPresenter>()).Container;
            activity.RunOnUiThread(() =>
            {
                var view = activity.Window.DecorView.RootView;
                // Full-size ARGB bitmap, four bytes per pixel.
                var bitmap = Bitmap.CreateBitmap(view.Width, view.Height, Bitmap.Config.Argb8888);
                view.Draw(new Canvas(bitmap));

                var folder = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures).AbsolutePath;
                // Creates the folder when it is missing; FileMode.Create replaces a picture of the
                // same name.
                Directory.CreateDirectory(folder);
                using (var stream = new FileStream(System.IO.Path.Combine(folder, name + ".png"), FileMode.Create))
                {
                    // PNG is lossless, so the quality value 100 has no effect.
                    bitmap.Compress(Bitmap.CompressFormat.Png, 100, stream);
                }
            });
        }

        public bool IsSetNamePossibleOnPhoto()
        {
            // Always true, so the menu always asks for a name first.
            return true;
        }
    }
}
