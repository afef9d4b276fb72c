/*
 * Reports the app version and whether it runs on iOS or Android.
 */
namespace BearingChecker.Core.Services
{
    public enum OSType
    {
        iOS,
        Android
    }

    public interface IInfoService
    {
        string GetCurrentVersion();
        OSType GetCurrentOS();
    }
}
