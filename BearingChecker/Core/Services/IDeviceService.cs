/*
 * Screen orientation control and a permission check, optionally with a popup.
 */
namespace BearingChecker.Core.Services
{
    public interface IDeviceService
    {
        void SetLandscapeMode();
        void SetPortraitMode();
        bool CheckPermissions(bool bPopup = true);
    }
}
