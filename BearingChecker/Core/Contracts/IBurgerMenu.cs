namespace BearingChecker.Core.Contracts
{
    /// <summary>
    /// Marks a screen whose toolbar icons are white.
    /// </summary>
    public interface IWhiteBurgerMenu
    {
    }

    /// <summary>
    /// Marks a screen whose toolbar icons are black.
    /// </summary>
    public interface IBlackBurgerMenu
    {
    }
}
