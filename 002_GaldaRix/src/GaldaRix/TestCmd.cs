namespace GaldaRix
{
    using System.Windows.Interop;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Architecture;
    using Autodesk.Revit.DB.ExtensibleStorage;
    using Autodesk.Revit.UI;
    using WinForms = System.Windows.Forms;
    using GaldaRix.ThumbnailMaker.View;
    using WT.Revit;

    /// <summary>
    /// With manual mode Revit opens no transaction for this command, so any model change must start
    /// its own.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    internal class TestCmd : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            
        
            RevitApp.Init(commandData);
            SettingsDialog w = new GaldaRix.ThumbnailMaker.View.SettingsDialog();
            // Show is modeless, so Execute returns Succeeded while the window is still open.
            w.Show();
           
           
            return Result.Succeeded;
        }
    }
}
