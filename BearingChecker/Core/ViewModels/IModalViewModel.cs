namespace BearingChecker.Core.ViewModels
{
    /// <summary>
    /// Marks a view model shown over the current screen instead of in its content frame.
    /// </summary>
    public interface IModalViewModel
    {
    }
}
