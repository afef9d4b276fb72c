using BearingChecker.Core.Models;

namespace BearingChecker.Droid
{
	public class DroidConstantes
	{
        /// <summary>
        /// Colour used for the disabled alarm state by both alarm colour converters; the indicator
        /// converter also makes it fully transparent.
        /// </summary>
        public static readonly Colors DISABLE_COLOR = new Colors(70, 76, 89);

        /// <summary>
        /// La couleur orange repère
        /// </summary>
        public static readonly Colors ORANGE_COLOR = new Colors(236, 102, 8);

        /// <summary>
        /// La couleur orange plus claire
        /// </summary>
        public static readonly Colors ORANGE_LIGHT_COLOR = new Colors(242, 162, 105);

        /// <summary>
        /// La couleur rouge repère
        /// </summary>
        public static readonly Colors RED_COLOR = new Colors(227, 24, 55);

        /// <summary>
        /// La couleur verte repère
        /// </summary>
        public static readonly Colors GREEN_COLOR = new Colors(4, 173, 88);

        /// <summary>
        /// La couleur jaune repère
        /// </summary>
        public static readonly Colors YELLOW_COLOR = new Colors(238, 184, 22);
	}
}
