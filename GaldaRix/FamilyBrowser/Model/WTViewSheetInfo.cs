/*
 * Plain data holder pairing one sheet's name and id with the placement data of its viewports and a
 * type id; it has no logic, and every property can be reassigned after construction.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace GaldaRix.FamilyBrowser.Model
{
    class WTViewSheetInfo
    {
        public WTViewSheetInfo(
            string viewSheetName, 
            ElementId viewSheetId,
            List<WTViewportInfo> viewportsInfo,
            ElementId viewTypeId)
        {
            ViewSheetName = viewSheetName;
            ViewSheetId = viewSheetId;
            ViewportsInfo = viewportsInfo;
            TypeId = viewTypeId;
        }

        public ElementId TypeId { get; set; }
        public string ViewSheetName { get; set; }
        public ElementId ViewSheetId { get; set; }
        public List<WTViewportInfo> ViewportsInfo { get; set; }
    }
}
