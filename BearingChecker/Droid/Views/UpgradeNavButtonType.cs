/*
 * Lists the navigation button kinds: previous, next, or none.
 */
namespace BearingChecker.Droid.Views
{
    internal enum UpgradeNavButtonType
    {
        Previous,
        Next,
        None
    }
}
