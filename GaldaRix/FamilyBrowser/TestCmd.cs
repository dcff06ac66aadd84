/*
 * Test command for a status-bar progress helper: Execute calls RevitApp.Init, labels a new bar's
 * operation "Testing" and returns success.
 */
using WT.Revit;
using ricaun.Revit.UI.StatusBar;
using System.Windows;

namespace GaldaRix.FamilyBrowser
{
    [Transaction(TransactionMode.Manual)]
    class TestCmd : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            RevitApp.Init(commandData);

            var statusBar = new RevitProgressBar(false);
            statusBar.SetCurrentOperation("Testing");

            return Result.Succeeded;
        }

        public void CallMess(int number, string name)
        {
            using (var statusBar = new RevitProgressBar(false))
            {
                // The callback shows each value i it receives in a message box and advances the
                // bar by one.
                statusBar.Run(name, number, i => 
                {
                    MessageBox.Show(i.ToString());
                    statusBar.Increment(1);
                });
            }
        }
    }
}
