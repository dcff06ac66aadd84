/*
 * Revit command that pops up one success notification through Notification.Wpf and returns
 * Succeeded, without reading or changing the document.
 */
using Autodesk.Revit;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.UI.Selection;

using Notification.Wpf;
using ricaun.Revit.UI.StatusBar;


namespace GaldaRix
{
    /// <summary>
    /// Manual mode means Revit opens no transaction, and Execute starts none either.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    class Testing_Notification : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var notificationManager = new NotificationManager();
            notificationManager.Show("title", "Message", NotificationType.Success);

            return Result.Succeeded;
        }

    }
}
