/*
 * Category kinds. Unknown is -1, and the others count up from ThreeD at 0.
 */
namespace GaldaRix.Controls
{
    public enum GaldaRixCategoryType
    {
        Unknown = -1,
        ThreeD = 0,
        TwoD,
        Annotation,
        Rebar,
        Truss
    }
}
