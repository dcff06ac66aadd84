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
            // SettingAction builds the window's view model and shows it modally, so Execute returns
            // once the window is closed.
            new ThumbnailMaker.Actions.SettingAction();
           
           
            return Result.Succeeded;
        }
    }
}
