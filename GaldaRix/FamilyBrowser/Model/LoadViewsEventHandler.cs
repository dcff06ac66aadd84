using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace GaldaRix.FamilyBrowser.Model
{
    /// <summary>
    /// Runs on Revit's API thread when Import Views' Load is pressed: copies the ticked drafting
    /// views, with their content, and schedules of the source project into the open project, and
    /// rebuilds the ticked sheets with their title block and their drafting views at the same places,
    /// in one transaction. A type whose name is already in the project is not copied: the project's
    /// type is used, without Revit's Duplicate Types dialog.
    /// </summary>
    public class LoadViewsEventHandler : IExternalEventHandler, IDuplicateTypeNamesHandler
    {
        void IExternalEventHandler.Execute(UIApplication app)
        {
            WT.Revit.RevitApp.Init(app);
            var viewModel = ImportViewsSingleton.Instance.ViewModel;
            Document source = viewModel.RevitSourceDocument;
            Document target = WT.Revit.RevitApp.Doc;
            var ticked = viewModel.ViewsSource.Where(x => x.IsChecked).ToList();

            using (Transaction t = new Transaction(target, "Import Views"))
            {
                t.Start();
                foreach (var view in ticked.Where(x => x.ViewType != WTViewType.SheetView))
                    CopyView(source, view.ViewId, target);
                foreach (var sheet in ticked.Where(x => x.ViewType == WTViewType.SheetView))
                    RebuildSheet(source, GetSheetInfo(source, sheet), target);
                t.Commit();
            }
            MessageBox.Show("Successfully imported the views into the project");
        }

        private static WTViewSheetInfo GetSheetInfo(Document source, WTViewInfo sheet)
        {
            var viewports = new FilteredElementCollector(source, sheet.ViewId).OfClass(typeof(Viewport)).Cast<Viewport>()
                .Select(vp => new WTViewportInfo(vp.Name, vp.ViewId, vp.GetBoxCenter(), source.GetElement(vp.ViewId).GetTypeId(),
                    vp.GetTypeId(), vp.LabelLineLength, vp.LabelOffset))
                .ToList();
            var titleBlock = new FilteredElementCollector(source, sheet.ViewId).OfCategory(BuiltInCategory.OST_TitleBlocks)
                .WhereElementIsNotElementType().FirstElement();
            return new WTViewSheetInfo(sheet.Name, sheet.ViewId, viewports, titleBlock?.GetTypeId() ?? ElementId.InvalidElementId);
        }

        /// <summary>
        /// Only drafting views can be copied between projects: a viewport showing a view of another
        /// kind is left off the rebuilt sheet.
        /// </summary>
        private void RebuildSheet(Document source, WTViewSheetInfo info, Document target)
        {
            var titleBlockType = info.TypeId == ElementId.InvalidElementId ? ElementId.InvalidElementId : CopyType(source, info.TypeId, target);
            ViewSheet sheet = ViewSheet.Create(target, titleBlockType);
            sheet.Name = info.ViewSheetName;
            foreach (var viewportInfo in info.ViewportsInfo)
            {
                if (((View)source.GetElement(viewportInfo.ViewId)).ViewType != ViewType.DraftingView)
                    continue;
                var view = CopyView(source, viewportInfo.ViewId, target);
                Viewport viewport = Viewport.Create(target, sheet.Id, view, viewportInfo.ViewSheetCoordiate);
                viewport.ChangeTypeId(CopyType(source, viewportInfo.ViewportTypeId, target));
                viewport.LabelLineLength = viewportInfo.LabelLineLength;
                viewport.LabelOffset = viewportInfo.LabelOffset;
            }
        }

        /// <summary>
        /// Revit copies a view between documents without its view-specific elements, so a drafting
        /// view's lines, text, regions and detail items are then copied from view to view. Elements
        /// without a category (the view's extents and revision table) are made by Revit for the new view.
        /// </summary>
        private ElementId CopyView(Document source, ElementId viewId, Document target)
        {
            var view = (View)source.GetElement(viewId);
            var copy = Copy(source, new List<ElementId> { viewId }, target).Select(target.GetElement).OfType<View>().First();
            if (view.ViewType == ViewType.DraftingView)
            {
                var content = new FilteredElementCollector(source, viewId).WhereElementIsNotElementType()
                    .Where(e => e.OwnerViewId == viewId && e.Category != null).Select(e => e.Id).ToList();
                if (content.Any())
                    ElementTransformUtils.CopyElements(view, content, copy, Transform.Identity, CopyOptions());
            }
            return copy.Id;
        }

        /// <summary>The project's type of the same family and name is used where there is one; otherwise the type is copied.</summary>
        private ElementId CopyType(Document source, ElementId typeId, Document target)
        {
            var type = (ElementType)source.GetElement(typeId);
            var projectType = new FilteredElementCollector(target).OfClass(type.GetType()).Cast<ElementType>()
                .FirstOrDefault(e => e.Name == type.Name && e.FamilyName == type.FamilyName && e.Category?.Id == type.Category?.Id);
            return projectType?.Id ?? Copy(source, new List<ElementId> { typeId }, target).First();
        }

        private ICollection<ElementId> Copy(Document source, ICollection<ElementId> ids, Document target)
        {
            return ElementTransformUtils.CopyElements(source, ids, target, Transform.Identity, CopyOptions());
        }

        private CopyPasteOptions CopyOptions()
        {
            var options = new CopyPasteOptions();
            options.SetDuplicateTypeNamesHandler(this);
            return options;
        }

        // Types of the same name that a copy brings along (a view's type) are the project's own.
        DuplicateTypeAction IDuplicateTypeNamesHandler.OnDuplicateTypeNamesFound(DuplicateTypeNamesHandlerArgs args) => DuplicateTypeAction.UseDestinationTypes;

        string IExternalEventHandler.GetName() => nameof(LoadViewsEventHandler);
    }
}
