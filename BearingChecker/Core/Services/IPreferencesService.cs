/*
 * Preference storage for string, int and boolean values by key, such as the keys in Constantes;
 * the boolean getter's default argument is false.
 */
namespace BearingChecker.Core.Services
{
    public interface IPreferencesService
    {
        string GetStringPreference(string pKey);
        void SetStringPreference(string pKey, string pValue);

        int GetIntPreference(string pKey);
        void SetIntPreference(string pKey, int pValue);

        bool GetBooleanPreference(string pKey, bool defaultValue = false);
        void SetBooleanPreference(string pKey, bool pValue);
    }
}
