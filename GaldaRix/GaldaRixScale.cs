/*
 * View scales listed in ascending order of the number in each name, with Metric members placed
 * among the others.
 */
namespace GaldaRix
{
    public enum GaldaRixScale
    {
        /// <summary>
        /// Stored values are list positions, not the scale numbers. For example, Eight is 4 and
        /// MetricFive is 3, so a scale's ratio cannot be read from its integer value.
        /// </summary>
        One = 0,
        Two,
        Four,
        MetricFive,
        Eight,
        MetricTen,
        Twelve,
        Sixteen,
        MetricTwenty,
        Twentyfour,
        MetricTwentyFive,
        Thirtytwo,
        FortyEight,
        MetricFifty,
        SixtyFour,
        NinetySix,
        MetricOneHundred,
        OneHundredTwenty,
        OneHundredTwentyEight,
        OneHundredNinetyTwo,
        MetricTwoHundred,
        TwoHundredForty,
        TwoHundredFiftySix,
        ThreeHundredSixty,
        ThreeHundredEightyFour,
        FourHundredEighty,
        MetricFiveHundred,
        SixHundred,
        SevenHundredTwenty,
        SevenHundredSixtyEight,
        NineHundredSixty,
        MetricOneThousand,
        TwelveHundred,
        NineteenHundredTwenty,
        MetricTwentyHundred,
        TwentyFourHundred,
        ThirtySixHundred,
        FortyEightHundred,
        MetricFifyHundred
    }
}
