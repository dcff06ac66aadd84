/*
 * Thirteen view orientations numbered from 0: four Top combinations, a floor plan, four elevations
 * and four Bottom combinations.
 */
namespace GaldaRix
{
    public enum GaldaRixViewType
    {
        TopFrontRight = 0,
        TopRightBack,
        TopBackLeft,
        TopLeftFront,
        FloorPlan,
        FrontElevation,
        BackElevation,
        RightElevation,
        LeftElevation,
        BottomFrontRight,
        BottomRightBack,
        BottomBackLeft,
        BottomLeftFront
    }
}
