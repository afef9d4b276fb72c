/*
 * Stores and returns a path for the bearing checker picture.
 */
namespace BearingChecker.Core.Profile
{
    public interface IUserInfo
    {
        string GetPathBearingCheckerPicture();
        void SetPathBearingCheckerPicture(string path);
    }
}
