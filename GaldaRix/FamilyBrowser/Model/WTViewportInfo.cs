/*
 * Plain record of one viewport on a sheet: the placed view, its position on the sheet, its view
 * and viewport type ids, and its label line length and offset.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace GaldaRix.FamilyBrowser.Model
{
    public class WTViewportInfo
    {
        public string Name;
        public WTViewportInfo(
            string name,
            ElementId viewId,
            XYZ viewSheetCoordiate,
            ElementId viewTypeId,
            ElementId viewportTypeId,
            double labelLineLength,
            XYZ labelOffset)
        {
            Name = name;
            ViewId = viewId;
            ViewSheetCoordiate = viewSheetCoordiate;
            TypeId = viewTypeId;
            ViewportTypeId = viewportTypeId;
            LabelLineLength = labelLineLength;
            LabelOffset = labelOffset;
        }

        public ElementId ViewportTypeId { get; set; }
        public ElementId TypeId { get; set; }
        public ElementId ViewId { get; set; }
        /// <summary>
        /// This is the only property without a setter, so the constructor alone fixes it; the
        /// constructor's viewTypeId is stored in TypeId.
        /// </summary>
        public XYZ ViewSheetCoordiate { get; }
        public double LabelLineLength { get; set; }
        public XYZ LabelOffset { get; set; }
    }
}
