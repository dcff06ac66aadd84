using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace GaldaRix.FamilyBrowser.Model
{
    /// <summary>
    /// Runs on Revit's API thread when Import Views' Load is pressed: copies the ticked drafting
    /// views and schedules of the source project into the open project, and rebuilds the ticked
    /// sheets with their title block and their views at the same places, in one transaction.
    /// </summary>
    public class LoadViewsEventHandler : IExternalEventHandler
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
                var views = ticked.Where(x => x.ViewType != WTViewType.SheetView).Select(x => x.ViewId).ToList();
                if (views.Any())
                    Copy(source, views, target);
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

        private static void RebuildSheet(Document source, WTViewSheetInfo info, Document target)
        {
            var titleBlockType = info.TypeId == ElementId.InvalidElementId ? ElementId.InvalidElementId : Copy(source, new List<ElementId> { info.TypeId }, target).First();
            ViewSheet sheet = ViewSheet.Create(target, titleBlockType);
            sheet.Name = info.ViewSheetName;
            foreach (var viewportInfo in info.ViewportsInfo)
            {
                var view = Copy(source, new List<ElementId> { viewportInfo.ViewId }, target).First();
                Viewport viewport = Viewport.Create(target, sheet.Id, view, viewportInfo.ViewSheetCoordiate);
                viewport.ChangeTypeId(Copy(source, new List<ElementId> { viewportInfo.ViewportTypeId }, target).First());
                viewport.LabelLineLength = viewportInfo.LabelLineLength;
                viewport.LabelOffset = viewportInfo.LabelOffset;
            }
        }

        private static ICollection<ElementId> Copy(Document source, ICollection<ElementId> ids, Document target)
        {
            return ElementTransformUtils.CopyElements(source, ids, target, Transform.Identity, new CopyPasteOptions());
        }

        string IExternalEventHandler.GetName() => nameof(LoadViewsEventHandler);
    }
}
