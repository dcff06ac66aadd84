// Stand-in for Revit's RevitAPIUI.dll: the application's UI side, ribbon, dockable panes, external
// commands and events. Revit is the host program and is not rebuilt; these keep what the add-in
// registers so that a host (the start example) can list it and run it. Members marked "stand-in"
// do not exist in Revit.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Autodesk.Revit.DB;
using Application = Autodesk.Revit.ApplicationServices.Application;

namespace Autodesk.Revit.UI
{
    public enum Result { Cancelled = 1, Succeeded = 0, Failed = -1 }
    public enum TaskDialogCommonButtons { None = 0, Ok = 1, Yes = 2, No = 4, Cancel = 8, Retry = 16, Close = 32 }
    public enum ExternalEventRequest { Accepted, Pending, Denied, TimedOut }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public interface IDockablePaneProvider
    {
        void SetupDockablePane(DockablePaneProviderData data);
    }

    public interface IDropHandler
    {
        void Execute(UIDocument document, object data);
    }

    public class DockablePaneProviderData
    {
        public FrameworkElement FrameworkElement { get; set; }
    }

    public class DockablePaneId
    {
        public DockablePaneId(Guid value) { Guid = value; }
        public Guid Guid { get; }
        public override bool Equals(object obj) => obj is DockablePaneId other && other.Guid == Guid;
        public override int GetHashCode() => Guid.GetHashCode();
    }

    public class DockablePanes
    {
        public class BuiltInDockablePanes
        {
            // The stand-in's own id for Revit's Project Browser pane.
            public static DockablePaneId ProjectBrowser { get; } = new DockablePaneId(new Guid("00000000-0000-0000-0000-000000000001"));
        }
    }

    public class DockablePane : IDisposable
    {
        private static readonly HashSet<DockablePaneId> Shown = new HashSet<DockablePaneId>();

        private readonly DockablePaneId id;
        public DockablePane(DockablePaneId id) { this.id = id; }
        public bool IsShown() => Shown.Contains(id);
        public void Show() => Shown.Add(id);
        public void Hide() => Shown.Remove(id);
        public void Dispose() { }
    }

    public class RibbonItem
    {
        public string ItemText { get; set; }
    }

    public class RibbonButton : RibbonItem
    {
        public ImageSource LargeImage { get; set; }
    }

    public class PushButton : RibbonButton
    {
        /// <summary>Stand-in: the command the button runs, as its PushButtonData named it.</summary>
        public string ClassName { get; set; }
    }

    public class PulldownButton : RibbonButton { }

    public class PushButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className)
        {
            Text = text;
            ClassName = className;
        }

        public string Text { get; set; }
        public string ClassName { get; }
    }

    public class RibbonPanel
    {
        internal RibbonPanel(string name) { Name = name; }
        public string Name { get; }
        private IList<RibbonItem> Items { get; } = new List<RibbonItem>();

        public RibbonItem AddItem(PushButtonData data)
        {
            var button = new PushButton { ItemText = data.Text, ClassName = data.ClassName };
            Items.Add(button);
            return button;
        }

        public IList<RibbonItem> GetItems() => Items.ToList();
    }

    public class UIControlledApplication
    {
        // Revit keeps its UIApplication in this private field; the add-in reaches it the same way in both.
        private readonly UIApplication m_uiapplication;

        /// <summary>Stand-in: the host builds it round its application.</summary>
        public UIControlledApplication(UIApplication uiApplication) { m_uiapplication = uiApplication; }

        /// <summary>Stand-in: what the add-in registered.</summary>
        public IList<RibbonPanel> Panels { get; } = new List<RibbonPanel>();
        public IDictionary<DockablePaneId, (string Title, IDockablePaneProvider Provider)> Panes { get; } =
            new Dictionary<DockablePaneId, (string, IDockablePaneProvider)>();

        public RibbonPanel CreateRibbonPanel(string panelName)
        {
            var panel = new RibbonPanel(panelName);
            Panels.Add(panel);
            return panel;
        }

        public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider)
        {
            if (Panes.ContainsKey(id))
                throw new Exceptions.InvalidOperationException("A pane with this id is already registered.");
            Panes.Add(id, (title, provider));
        }
    }

    public class UIApplication : IDisposable
    {
        /// <summary>Stand-in: the host makes it round its application.</summary>
        public UIApplication(Application application) { Application = application; }

        public Application Application { get; }
        public UIDocument ActiveUIDocument { get; set; }
        public DockablePane GetDockablePane(DockablePaneId id) => new DockablePane(id);

        /// <summary>Revit runs the drop handler when the user drops in a view; the stand-in runs it on the active document.</summary>
        public static void DoDragDrop(object dragData, IDropHandler handler)
        {
            handler.Execute(Current?.ActiveUIDocument, dragData);
        }

        /// <summary>Stand-in: the running application, as Revit has one per session.</summary>
        public static UIApplication Current { get; set; }

        public void Dispose() { }
    }

    public class UIDocument : IDisposable
    {
        public UIDocument(Document document) { Document = document; }

        public Document Document { get; }
        public View ActiveView { get => Document.ActiveView; set => Document.ActiveView = value; }

        public IList<UIView> GetOpenUIViews()
        {
            return Document.ActiveView == null ? new List<UIView>() : new List<UIView> { new UIView(Document.ActiveView.Id) };
        }

        /// <summary>Revit lets the user place the type in a view; the stand-in has no view to place it in.</summary>
        public void PostRequestForElementTypePlacement(ElementType elementType) { }
        public void Dispose() { }
    }

    public class UIView : IDisposable
    {
        private IList<XYZ> corners = new List<XYZ> { new XYZ(-1, -1, 0), new XYZ(1, 1, 0) };
        internal UIView(ElementId viewId) { ViewId = viewId; }

        public ElementId ViewId { get; }
        public IList<XYZ> GetZoomCorners() => corners.ToList();
        public void ZoomToFit() { }
        public void ZoomAndCenterRectangle(XYZ viewCorner1, XYZ viewCorner2) => corners = new List<XYZ> { viewCorner1, viewCorner2 };
        public void Dispose() { }
    }

    public class ExternalCommandData
    {
        /// <summary>Stand-in: the host hands it to each command it runs.</summary>
        public ExternalCommandData(UIApplication application) { Application = application; }
        public UIApplication Application { get; set; }
    }

    /// <summary>Revit runs a raised event's handler when it is idle; the stand-in runs it at once on the current application.</summary>
    public class ExternalEvent : IDisposable
    {
        private readonly IExternalEventHandler handler;
        private ExternalEvent(IExternalEventHandler handler) { this.handler = handler; }

        public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler);

        public ExternalEventRequest Raise()
        {
            if (UIApplication.Current == null)
                return ExternalEventRequest.Denied;
            handler.Execute(UIApplication.Current);
            return ExternalEventRequest.Accepted;
        }

        public void Dispose() { }
    }
}

namespace Autodesk.Revit.UI.Events
{
    /// <summary>Imported by the add-in; nothing of it is used.</summary>
    public static class NamespacePlaceholder { }
}

namespace Autodesk.Revit.UI.Selection
{
    /// <summary>Imported by the add-in; nothing of it is used.</summary>
    public static class NamespacePlaceholder { }
}

namespace Autodesk.Revit
{
    /// <summary>Imported by the add-in; nothing of it is used.</summary>
    public static class NamespacePlaceholder { }
}
