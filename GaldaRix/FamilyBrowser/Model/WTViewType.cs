namespace GaldaRix.FamilyBrowser.Model
{
    /// <summary>
    /// The kinds of view Import Views offers; the list is sorted in this order.
    /// </summary>
    public enum WTViewType
    {
        DraftingView,
        ScheduleView,
        LegendView,
        SheetView
    }

    /// <summary>
    /// Which kinds Import Views shows; the first, at 0, shows them all.
    /// </summary>
    public enum ShowOption
    {
        ShowAllViews,
        ShowDraftingViewsOnly,
        ShowSchedulesAndReportsOnly,
        ShowSheetsOnly
    }
}
