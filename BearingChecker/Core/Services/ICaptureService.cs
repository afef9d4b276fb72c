/*
 * Takes named screenshots and tells whether photos can carry a name.
 */
namespace BearingChecker.Core.Services
{
    public interface ICaptureService
    {
        void TakeScreenshot(string name);
        bool IsSetNamePossibleOnPhoto();
    }
}
