// Small working replacement for Nice3point.Revit.Extensions, written from the add-in's one call:
// a push button on a ribbon panel that runs an external command.
using Autodesk.Revit.UI;

namespace Nice3point.Revit.Extensions
{
    public static class RibbonExtensions
    {
        /// <summary>Adds a button that runs TCommand, named after the command's full type name.</summary>
        public static PushButton AddPushButton<TCommand>(this RibbonPanel panel, string buttonText) where TCommand : IExternalCommand, new()
        {
            var command = typeof(TCommand);
            var data = new PushButtonData(command.FullName, buttonText, command.Assembly.Location, command.FullName);
            return (PushButton)panel.AddItem(data);
        }
    }
}
