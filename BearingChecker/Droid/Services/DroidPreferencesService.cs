/*
 * Stores strings, ints and booleans in the default shared preferences. A missing key reads as
 * null, 0 or the given default, which is false unless stated.
 */
using Android.App;
using Android.Content;
using Android.Preferences;
using BearingChecker.Core.Services;

namespace BearingChecker.Droid.Services
{
    /// <summary>
    /// Preferences kept in the app's default shared preferences.
    /// </summary>
    public class DroidPreferencesService : IPreferencesService
    {
        /// <summary>
        /// Fetched on each use from the application context.
        /// </summary>
        private ISharedPreferences Preferences => PreferenceManager.GetDefaultSharedPreferences(Application.Context);

        public string GetStringPreference(string pKey)
        {
            return Preferences.GetString(pKey, null);
        }

        public void SetStringPreference(string pKey, string pValue)
        {
            // Apply updates the in-memory values at once and writes them to disk in the
            // background.
            Preferences.Edit().PutString(pKey, pValue).Apply();
        }

        public int GetIntPreference(string pKey)
        {
            // A stored 0 and a missing key cannot be told apart.
            return Preferences.GetInt(pKey, 0);
        }

        public void SetIntPreference(string pKey, int pValue)
        {
            Preferences.Edit().PutInt(pKey, pValue).Apply();
        }

        public bool GetBooleanPreference(string pKey, bool defaultValue = false)
        {
            return Preferences.GetBoolean(pKey, defaultValue);
        }

        public void SetBooleanPreference(string pKey, bool pValue)
        {
            Preferences.Edit().PutBoolean(pKey, pValue).Apply();
        }
    }
}
