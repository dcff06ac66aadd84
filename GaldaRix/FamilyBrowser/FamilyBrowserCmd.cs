/*
 * Revit external command that calls RevitApp.Init with the command data, then brings a dockable
 * pane into view and reports success.
 */
using WT.Revit;

namespace GaldaRix.FamilyBrowser
{
    [Transaction(TransactionMode.Manual)]
    class FamilyBrowserCmd : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            RevitApp.Init(commandData);

            // GetDockablePane finds the pane by this fixed id, so it must match the id the pane
            // was registered under.
            DockablePaneId pId = new DockablePaneId(new Guid("2CDBDA01-3EF3-485E-A56E-B400E4CD71D8"));
            DockablePane pane = commandData.Application.GetDockablePane(pId);
            pane.Show();

            return Result.Succeeded;
        }
    }
}
