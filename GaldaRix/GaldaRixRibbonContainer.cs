/*
 * Groups the ribbon panel and its push and pulldown buttons in one object so other code can reach
 * them once the ribbon is built; each property starts as a null-forgiven placeholder until
 * assigned.
 */
using Autodesk.Revit.UI;

namespace GaldaRix;

internal class GaldaRixRibbonContainer
{
    // Panels
    internal RibbonPanel GaldaRixPanel { get; set; } = null!;

    // Buttons
    internal PushButton Refresh { get; set; } = null!;
    internal PushButton License { get; set; } = null!;
    internal PushButton RunAndSave { get; set; } = null!;
    internal PushButton OverrideSettings { get; set; } = null!;
    internal PushButton Batch { get; set; } = null!;


    internal PulldownButton PullButton { get; set; } = null!;


    public GaldaRixRibbonContainer()
    {

    }
}
