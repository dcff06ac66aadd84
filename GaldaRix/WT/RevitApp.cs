using System.Reflection;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace WT.Revit
{
    /// <summary>
    /// The Revit context the add-in reads: set at start-up and again by each command and external
    /// event. The document is not kept: it follows Revit's active document on every read.
    /// </summary>
    public static class RevitApp
    {
        public static UIApplication UiApp { get; private set; }
        public static Application App => UiApp?.Application;
        public static UIDocument UiDoc => UiApp?.ActiveUIDocument;
        public static Document Doc => UiDoc?.Document;

        /// <summary>
        /// At start-up Revit hands over only a UIControlledApplication; the UIApplication it wraps
        /// is read from the private field Revit keeps it in.
        /// </summary>
        public static void Init(UIControlledApplication application)
        {
            var field = typeof(UIControlledApplication).GetField("m_uiapplication", BindingFlags.NonPublic | BindingFlags.Instance);
            Init((UIApplication)field.GetValue(application));
        }

        public static void Init(ExternalCommandData commandData) => Init(commandData.Application);

        public static void Init(UIApplication app) => UiApp = app;
    }

    public static class ElementIdExtensions
    {
        /// <summary>The element with this id in the active document.</summary>
        public static Element Element(this ElementId id) => RevitApp.Doc.GetElement(id);
    }
}
