// Stand-in for Revit's RevitAPI.dll: views, view settings, image export and geometry, kept in memory.
// Revit draws views; the stand-in only keeps their settings and what they hide, so that the add-in's
// code that sets up a preview view runs outside Revit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum ViewType
    {
        Undefined, FloorPlan, CeilingPlan, Elevation, ThreeD, Schedule, DrawingSheet, ProjectBrowser, Report,
        DraftingView, Legend, SystemBrowser, EngineeringPlan, AreaPlan, Section, Detail, CostReport, LoadsReport,
        PresureLossReport, ColumnSchedule, PanelSchedule, Walkthrough, Rendering, Internal,
    }

    public enum ViewFamily { Invalid, ThreeDimensional, FloorPlan, Elevation, Section, Drafting, Legend, Schedule, Sheet }
    public enum ViewDetailLevel { Undefined = 0, Coarse = 1, Medium = 2, Fine = 3 }
    public enum DisplayStyle { Undefined, Wireframe, HLR, Shading, ShadingWithEdges, Rendering, Realistic, FlatColors, RealisticWithEdges }
    public enum ViewDuplicateOption { Duplicate, WithDetailing, AsDependent }
    public enum TemporaryViewMode { RevealHiddenElements, TemporaryHideIsolate, PreviewFamilyVisibility }
    public enum PreviewFamilyVisibilityMode { Off = 0, On = 1, Uncut = 2 }

    public class View : Element
    {
        internal HashSet<ElementId> HiddenElementIds { get; } = new HashSet<ElementId>();
        internal HashSet<ElementId> HiddenCategoryIds { get; } = new HashSet<ElementId>();

        /// <summary>Stand-in: the view's kind, set by the host.</summary>
        public ViewType ViewType { get; set; }
        public bool IsTemplate { get; set; }
        public bool CanBePrinted { get; set; } = true;
        public string Title => Name;
        public int Scale { get; set; } = 100;
        public ViewDetailLevel DetailLevel { get; set; } = ViewDetailLevel.Coarse;
        public DisplayStyle DisplayStyle { get; set; } = DisplayStyle.HLR;
        public bool AreAnnotationCategoriesHidden { get; set; }
        public bool AreImportCategoriesHidden { get; set; }
        public bool CropBoxActive { get; set; }
        public bool CropBoxVisible { get; set; }
        public BoundingBoxXYZ CropBox { get; set; } = new BoundingBoxXYZ();
        public XYZ Origin { get; set; } = XYZ.Zero;
        public XYZ ViewDirection { get; set; } = new XYZ(0, 0, 1);
        public XYZ UpDirection { get; set; } = new XYZ(0, 1, 0);
        public XYZ RightDirection { get; set; } = new XYZ(1, 0, 0);
        public TemporaryViewModes TemporaryViewModes { get; } = new TemporaryViewModes();
        private ViewDisplayModel displayModel = new ViewDisplayModel();

        /// <summary>
        /// In this stub duplicateOption is ignored. Every option copies only the name (with " Copy
        /// 1" appended), kind, scale, category and orientation. Revit honours the option, keeping
        /// detailing for WithDetailing and making a dependent view for AsDependent.
        /// </summary>
        public ElementId Duplicate(ViewDuplicateOption duplicateOption)
        {
            var copy = (View)Activator.CreateInstance(GetType());
            copy.Name = Name + " Copy 1";
            copy.ViewType = ViewType;
            copy.Scale = Scale;
            copy.Category = Category;
            copy.Origin = Origin;
            copy.ViewDirection = ViewDirection;
            copy.UpDirection = UpDirection;
            copy.RightDirection = RightDirection;
            return Document.Create(copy).Id;
        }

        public ViewCropRegionShapeManager GetCropRegionShapeManager() => new ViewCropRegionShapeManager(this);
        public ViewDisplayModel GetViewDisplayModel() => displayModel;
        public void SetViewDisplayModel(ViewDisplayModel viewDisplayModel) => displayModel = viewDisplayModel;
        // Revit draws the background and the temporary hiding; the stand-in draws nothing.
        public void SetBackground(ViewDisplayBackground background) { }
        public bool AreGraphicsOverridesAllowed() => !IsTemplate;
        /// <summary>
        /// These checks answer true for any input in this stub. Revit returns false where a
        /// category cannot be hidden, or where a view template controls the detail level or display
        /// style.
        /// </summary>
        public bool CanCategoryBeHidden(ElementId elementId) => true;
        public bool CanModifyDetailLevel() => true;
        public bool CanModifyDisplayStyle() => true;

        public void SetCategoryHidden(ElementId categoryId, bool hide)
        {
            if (hide) HiddenCategoryIds.Add(categoryId); else HiddenCategoryIds.Remove(categoryId);
        }

        public void HideElements(ICollection<ElementId> elementIdSet) => HiddenElementIds.UnionWith(elementIdSet);
        public void UnhideElements(ICollection<ElementId> elementIdSet) => HiddenElementIds.ExceptWith(elementIdSet);
        public void HideElementTemporary(ElementId elementId) { }
        public void HideElementsTemporary(ICollection<ElementId> elementIds) { }
        public void HideCategoryTemporary(ElementId elementId) { }
    }

    public class TableView : View { }
    public class ViewSchedule : TableView { }
    public class ViewPlan : View { }
    public class ViewSection : View { }

    public class ViewSheet : View
    {
        /// <summary>A new sheet with an instance of the title block type (none for an invalid id).</summary>
        public static ViewSheet Create(Document document, ElementId titleBlockTypeId)
        {
            var sheet = document.Create(new ViewSheet { ViewType = ViewType.DrawingSheet, Name = "Unnamed" });
            if (titleBlockTypeId != ElementId.InvalidElementId)
                document.Create(new FamilyInstance
                {
                    TypeId = titleBlockTypeId,
                    OwnerViewId = sheet.Id,
                    Category = Category.GetCategory(document, new ElementId(BuiltInCategory.OST_TitleBlocks)),
                });
            return sheet;
        }

        public ISet<ElementId> GetAllPlacedViews()
        {
            return new HashSet<ElementId>(new FilteredElementCollector(Document, Id).OfClass(typeof(Viewport))
                .Cast<Viewport>().Select(v => v.ViewId));
        }
    }

    public class Viewport : Element
    {
        public ElementId ViewId { get; set; }
        internal XYZ BoxCenter { get; set; } = XYZ.Zero;
        public double LabelLineLength { get; set; }
        public XYZ LabelOffset { get; set; } = XYZ.Zero;
        public XYZ GetBoxCenter() => BoxCenter;

        public static Viewport Create(Document document, ElementId viewSheetId, ElementId viewId, XYZ point)
        {
            return document.Create(new Viewport { ViewId = viewId, OwnerViewId = viewSheetId, BoxCenter = point });
        }
    }

    public class View3D : View
    {
        private XYZ forward = new XYZ(-1, 1, -1).Normalize();

        public static View3D CreateIsometric(Document document, ElementId viewFamilyTypeId)
        {
            // In this stub viewFamilyTypeId is ignored and the view is always named {3D}; Revit
            // creates the view from that type.
            return document.Create(new View3D { ViewType = ViewType.ThreeD, Name = "{3D}" });
        }

        /// <summary>
        /// Only a forward direction is kept in this stub; Revit's ViewOrientation3D also holds an
        /// eye position and an up direction.
        /// </summary>
        public ViewOrientation3D GetOrientation() => new ViewOrientation3D(forward);
        public void OrientTo(XYZ forwardDirection) => forward = forwardDirection.Normalize();
        public bool CanBeLocked() => true;
        public void SaveOrientation() { }
        // The stand-in draws nothing, so a locked orientation changes nothing.
        public void SaveOrientationAndLock() { }
        public void Unlock() { }
    }

    public class ViewOrientation3D
    {
        internal ViewOrientation3D(XYZ forward) { ForwardDirection = forward; }
        public XYZ ForwardDirection { get; }
    }

    public class ViewFamilyType : ElementType
    {
        public ViewFamily ViewFamily { get; set; }
    }

    public class TemporaryViewModes
    {
        public PreviewFamilyVisibilityMode PreviewFamilyVisibility { get; set; }
        /// <summary>
        /// Both checks answer true for any input in this stub; Revit reports whether the view
        /// supports the mode or state.
        /// </summary>
        public bool IsModeAvailable(TemporaryViewMode mode) => true;
        public bool IsValidState(PreviewFamilyVisibilityMode state) => true;
    }

    public class ViewDisplayModel : IDisposable
    {
        public bool EnableSilhouettes { get; set; }
        public ElementId SilhouetteEdgesGStyleId { get; set; } = ElementId.InvalidElementId;
        public bool SmoothEdges { get; set; }
        public void Dispose() { }
    }

    public class ViewDisplayBackground : IDisposable
    {
        public static ViewDisplayBackground CreateGradient(Color skyColor, Color horizonColor, Color groundColor) => new ViewDisplayBackground();

        public void Dispose() { }
    }

    public class ViewCropRegionShapeManager
    {
        private readonly View view;
        internal ViewCropRegionShapeManager(View view) { this.view = view; }

        /// <summary>
        /// The crop box's Transform is ignored in this stub. The single loop is always the
        /// axis-aligned rectangle from Min to Max at the height Min.Z; for example, Min (0,0,0) and
        /// Max (2,1,5) give corners (0,0,0), (2,0,0), (2,1,0) and (0,1,0). Revit returns the view's
        /// actual crop shape, which can be non-rectangular.
        /// </summary>
        public IList<CurveLoop> GetCropShape()
        {
            var box = view.CropBox;
            var corners = new[]
            {
                box.Min, new XYZ(box.Max.X, box.Min.Y, box.Min.Z), new XYZ(box.Max.X, box.Max.Y, box.Min.Z), new XYZ(box.Min.X, box.Max.Y, box.Min.Z),
            };
            var loop = new CurveLoop();
            for (var i = 0; i < 4; i++)
                loop.Curves.Add(new Curve(corners[i], corners[(i + 1) % 4]));
            return new List<CurveLoop> { loop };
        }
    }

    public enum ExportRange { CurrentView, VisibleRegionOfCurrentView, SetOfViews }
    public enum ZoomFitType { FitToPage, Zoom }
    public enum FitDirectionType { Horizontal, Vertical }
    public enum ImageFileType { BMP, JPEGLossless, JPEGMedium, JPEGSmallest, PNG, TARGA, TIFF }
    public enum ImageResolution { DPI_72, DPI_150, DPI_300, DPI_600 }

    public class ImageExportOptions : IDisposable
    {
        internal IList<ElementId> ViewsAndSheets { get; private set; } = new List<ElementId>();
        public ExportRange ExportRange { get; set; }
        public ZoomFitType ZoomType { get; set; }
        public FitDirectionType FitDirection { get; set; }
        public ImageFileType HLRandWFViewsFileType { get; set; }
        public ImageFileType ShadowViewsFileType { get; set; }
        public ImageResolution ImageResolution { get; set; }
        public int PixelSize { get; set; }
        public string FilePath { get; set; }

        /// <summary>The name Revit gives the image of a view: the document's title, the view's kind and name.</summary>
        public static string GetFileName(Document document, ElementId viewId)
        {
            var view = document.GetElement(viewId) as View;
            return $"{document.Title} - {view?.ViewType} - {view?.Name}.png";
        }

        public void SetViewsAndSheets(IList<ElementId> viewsAndSheets) => ViewsAndSheets = viewsAndSheets.ToList();
        public void Dispose() { }
    }

    public class XYZ
    {
        public XYZ(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static XYZ Zero { get; } = new XYZ(0, 0, 0);
        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public XYZ Add(XYZ source) => new XYZ(X + source.X, Y + source.Y, Z + source.Z);
        public XYZ Subtract(XYZ source) => new XYZ(X - source.X, Y - source.Y, Z - source.Z);
        public XYZ Multiply(double value) => new XYZ(X * value, Y * value, Z * value);
        public double GetLength() => Math.Sqrt(DotProduct(this));
        public XYZ Normalize() => Multiply(1 / GetLength());
        public double DotProduct(XYZ source) => X * source.X + Y * source.Y + Z * source.Z;
        public double DistanceTo(XYZ source) => Subtract(source).GetLength();
        public bool IsAlmostEqualTo(XYZ source) => DistanceTo(source) < 1e-9;
        public static bool IsWithinLengthLimits(XYZ point) => Math.Abs(point.X) < 1e6 && Math.Abs(point.Y) < 1e6 && Math.Abs(point.Z) < 1e6;
    }

    public class Transform
    {
        public static Transform Identity => new Transform();
        internal XYZ Origin { get; set; } = XYZ.Zero;
        /// <summary>
        /// Only the origin is added in this stub; Revit's Transform also applies its basis vectors,
        /// so a rotated or scaled transform maps points differently.
        /// </summary>
        public XYZ OfPoint(XYZ point) => point.Add(Origin);
    }

    public class BoundingBoxXYZ
    {
        public XYZ Min { get; set; } = XYZ.Zero;
        public XYZ Max { get; set; } = XYZ.Zero;
        public Transform Transform { get; set; } = Transform.Identity;
        public bool Enabled { get; set; } = true;
    }

    public class Outline : IDisposable
    {
        public Outline(XYZ minimumPoint, XYZ maximumPoint)
        {
            MinimumPoint = minimumPoint;
            MaximumPoint = maximumPoint;
        }

        public XYZ MinimumPoint { get; set; }
        public XYZ MaximumPoint { get; set; }

        public void AddPoint(XYZ point)
        {
            MinimumPoint = new XYZ(Math.Min(MinimumPoint.X, point.X), Math.Min(MinimumPoint.Y, point.Y), Math.Min(MinimumPoint.Z, point.Z));
            MaximumPoint = new XYZ(Math.Max(MaximumPoint.X, point.X), Math.Max(MaximumPoint.Y, point.Y), Math.Max(MaximumPoint.Z, point.Z));
        }

        public void Dispose() { }
    }

    public class Options { public View View { get; set; } }

    public class GeometryObject { public bool IsElementGeometry { get; set; } = true; }

    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        internal List<GeometryObject> Objects { get; } = new List<GeometryObject>();
        public IEnumerator<GeometryObject> GetEnumerator() => Objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class GeometryInstance : GeometryObject
    {
        internal GeometryElement SymbolGeometry { get; set; } = new GeometryElement();
        public GeometryElement GetInstanceGeometry() => SymbolGeometry;
    }

    public class Solid : GeometryObject
    {
        internal BoundingBoxXYZ Box { get; set; } = new BoundingBoxXYZ();
        public BoundingBoxXYZ GetBoundingBox() => Box;
    }

    public class Curve : GeometryObject
    {
        private readonly XYZ[] ends;
        internal Curve(XYZ start, XYZ end) { ends = new[] { start, end }; }
        public XYZ GetEndPoint(int index) => ends[index];
    }

    public class CurveLoop : IEnumerable<Curve>, IDisposable
    {
        internal List<Curve> Curves { get; } = new List<Curve>();
        public IEnumerator<Curve> GetEnumerator() => Curves.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void Dispose() { }
    }

    public class Surface : GeometryObject { }

    public class Plane : Surface
    {
        public XYZ Normal { get; private set; }
        public XYZ Origin { get; private set; }
        public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin) => new Plane { Normal = normal.Normalize(), Origin = origin };
    }
}
