/*
 * Opens the device's Wi-Fi settings screen.
 */
namespace BearingChecker.Core.Services
{
    public interface IWifiService
    {
        void OpenWiFiSettings();
    }
}
