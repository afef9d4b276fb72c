using BearingChecker.Core.Profile;
using BearingChecker.Core.Services;
using MvvmCross.Platform;

namespace BearingChecker.Droid.Profile
{
    /// <summary>
    /// The path of the bearing picture, kept in the preferences; none until one is set.
    /// </summary>
    public class DroidUserInfo : IUserInfo
    {
        private const string PREF_PICTURE_PATH = "preferences_picture_path";

        public string GetPathBearingCheckerPicture()
        {
            return Mvx.Resolve<IPreferencesService>().GetStringPreference(PREF_PICTURE_PATH);
        }

        public void SetPathBearingCheckerPicture(string path)
        {
            Mvx.Resolve<IPreferencesService>().SetStringPreference(PREF_PICTURE_PATH, path);
        }
    }
}
