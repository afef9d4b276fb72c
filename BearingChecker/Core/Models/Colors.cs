using MvvmCross.Platform.UI;

namespace BearingChecker.Core.Models
{
    /// <summary>
    /// RGB colour of the core; as an MvxColor it can be bound through the NativeColor converter.
    /// </summary>
    public class Colors : MvxColor
    {
        public Colors(int pRed, int pGreen, int pBlue) : base(pRed, pGreen, pBlue)
        {
        }

        public int Red => R;
        public int Green => G;
        public int Blue => B;
    }
}
