/*
 * Pairs a Revit built-in category id, stored as a long, with a display name and a flag for
 * categories already in use. Static methods build fixed 3D, 2D and truss lists anew on each call,
 * split a list into used and unused parts by id, or mark used entries in place.
 * GetGaldaRixCategoryType classifies an id by testing these lists in a fixed order, and the first
 * list containing the id decides its type.
 */
using System.Collections.Generic;
using System.Windows;
using Autodesk.Revit.DB;

namespace GaldaRix.Controls
{
    public class GaldaRixCategoryInfo
    {
        /// <summary>
        /// Holds the BuiltInCategory enum value cast to long, so it compares directly with the long
        /// id lists passed to the filter methods.
        /// </summary>
        public long Id { get; set; }
        public string CategoryName { get; set; }
        /// <summary>
        /// Collapsed from the constructor. Only the two warning methods change it, and only ever to
        /// Visible.
        /// </summary>
        public Visibility AlreadyAddedCategoryWarning { get; set; }
        /// <summary>
        /// Follows the warning flag, so only marked entries enable their tooltip. Assignments are
        /// ignored.
        /// </summary>
        public bool IsToolTipEnabled
        {
            get => AlreadyAddedCategoryWarning == Visibility.Visible;
            set { }
        }

        public GaldaRixCategoryInfo(Autodesk.Revit.DB.BuiltInCategory targetId, string targetCategory) // 统一转变数据格式，让不同格式统一，这个类目的是是管理BIMETA分类下的BuiltInCategory和标签名
        {
            Id = (long)targetId;
            CategoryName = targetCategory;
            AlreadyAddedCategoryWarning = Visibility.Collapsed;
        }

        /// <summary>
        /// Truss categories are kept apart from the 3D list, and GetGaldaRixCategoryType checks 3D
        /// before truss, so an id put in both lists would be classed as 3D.
        /// </summary>
        public static IList<GaldaRixCategoryInfo> GetTrussCategories()//加载Category的步骤2
        {
            return new List<GaldaRixCategoryInfo>()
            {
                new GaldaRixCategoryInfo(BuiltInCategory.OST_Truss, "Structural Trusses"),
                new GaldaRixCategoryInfo(BuiltInCategory.OST_StructuralTruss, "Trusses")
            };
        }
        /// <summary>
        /// Every call builds new objects, so warnings set on one returned list never carry into the
        /// next call. The entries are returned in the order written here.
        /// </summary>
        public static IList<GaldaRixCategoryInfo> GetThreeDBIMetaCategories()
        {
            return new List<GaldaRixCategoryInfo>()
            {
                new GaldaRixCategoryInfo(BuiltInCategory.OST_DuctTerminal,"Air Terminals"),
                new GaldaRixCategoryInfo(BuiltInCategory.OST_CableTrayFitting,"Cable Tray Fittings"),
                new GaldaRixCategoryInfo(BuiltInCategory.OST_Casework,"Casework"),
                new GaldaRixCategoryInfo(BuiltInCategory.OST_Columns,"Columns"),
                new GaldaRixCategoryInfo(BuiltInCategory.OST_CommunicationDevices,"Communication Devices"),
                new GaldaRixCategoryInfo(BuiltInCategory.OST_ConduitFitting,"Conduit Fittings"),
                new GaldaRixCategoryInfo(BuiltInCategory.OST_DataDevices,"Data Devices"),
                new GaldaRixCategoryInfo(BuiltInCategory.OST_Doors,"Doors"),
                new GaldaRixCategoryInfo(BuiltInCategory.OST_DuctAccessory,"Duct Acessories"),
                new GaldaRixCategoryInfo(BuiltInCategory.OST_DuctFitting,"Duct Fittings"),
                new GaldaRixCategoryInfo(BuiltInCategory.OST_ElectricalEquipment,"Electrical Equipment"),
                new GaldaRixCategoryInfo(BuiltInCategory.OST_ElectricalFixtures,"Electrical Fixtures"),
                new GaldaRixCategoryInfo(BuiltInCategory.OST_Entourage,"Entourage"),
                new GaldaRixCategoryInfo(BuiltInCategory.OST_FireAlarmDevices,"Fire Alarm Devices"),
                new GaldaRixCategoryInfo(BuiltInCategory.OST_Furniture,"Furniture"),
                new GaldaRixCategoryInfo(BuiltInCategory.OST_FurnitureSystems,"Furniture Systems"),
                new GaldaRixCategoryInfo(BuiltInCategory.OST_GenericModel,"Generic Models"),
                new GaldaRixCategoryInfo(BuiltInCategory.OST_LightingDevices,"Lighting Devices"),
                new GaldaRixCategoryInfo(BuiltInCategory.OST_LightingFixtures,"Lighting Fixtures"),
                new GaldaRixCategoryInfo(BuiltInCategory.OST_Mass,"Mass"),
                new GaldaRixCategoryInfo(BuiltInCategory.OST_MechanicalEquipment,"Mechanical Equipment"),
                new GaldaRixCategoryInfo(BuiltInCategory.OST_NurseCallDevices,"Nurse Call Devices"),
                new GaldaRixCategoryInfo(BuiltInCategory.OST_Parking,"Parking"),
                new GaldaRixCategoryInfo(BuiltInCategory.OST_PipeAccessory,"Pipe Accessories"),
                new GaldaRixCategoryInfo(BuiltInCategory.OST_PipeFitting,"Pipe Fittings"),
                new GaldaRixCategoryInfo(BuiltInCategory.OST_Planting,"Planting"),
                new GaldaRixCategoryInfo(BuiltInCategory.OST_PlumbingFixtures,"Plumbing Fixtures"),
                new GaldaRixCategoryInfo(BuiltInCategory.OST_StairsRailing,"Railings"),
                new GaldaRixCategoryInfo(BuiltInCategory.OST_RailingSupport,"Railing Supports"),
                new GaldaRixCategoryInfo(BuiltInCategory.OST_RailingTermination,"Railing Terminator"),
                new GaldaRixCategoryInfo(BuiltInCategory.OST_SecurityDevices,"Security Devices"),
                new GaldaRixCategoryInfo(BuiltInCategory.OST_Site,"Site"),
                new GaldaRixCategoryInfo(BuiltInCategory.OST_SpecialityEquipment,"Specialty Equipment"),
                new GaldaRixCategoryInfo(BuiltInCategory.OST_Sprinklers,"Sprinklers"),
                new GaldaRixCategoryInfo(BuiltInCategory.OST_StructuralColumns,"Structural Columns"),
                new GaldaRixCategoryInfo(BuiltInCategory.OST_StructConnections,"Structural Connections"),
                new GaldaRixCategoryInfo(BuiltInCategory.OST_StructuralFoundation,"Structural Foundations"),
                new GaldaRixCategoryInfo(BuiltInCategory.OST_StructuralFraming,"Structural Framing"),
                new GaldaRixCategoryInfo(BuiltInCategory.OST_StructuralStiffener,"Structural Stiffeners"),
                new GaldaRixCategoryInfo(BuiltInCategory.OST_TelephoneDevices,"Telephone Devices"),
                new GaldaRixCategoryInfo(BuiltInCategory.OST_Windows,"Windows"),
                new GaldaRixCategoryInfo(BuiltInCategory.OST_CurtainWallPanels,"Curtain Panels"),
                new GaldaRixCategoryInfo(BuiltInCategory.OST_BoundaryConditions,"Boundary Conditions")
            };
        }

        /// <summary>
        /// Built anew per call like the 3D list. GetGaldaRixCategoryType tests this list second,
        /// after the 3D one.
        /// </summary>
        public static IList<GaldaRixCategoryInfo> GetTwoDBIMetaCategories()
        {
            return new List<GaldaRixCategoryInfo>()
            {
                new GaldaRixCategoryInfo(BuiltInCategory.OST_DetailComponents,"Detail Items"),
                new GaldaRixCategoryInfo(BuiltInCategory.OST_ProfileFamilies,"Profiles"),
                new GaldaRixCategoryInfo(BuiltInCategory.OST_DivisionProfile,"Division Profiles"),
            };
        }
        /// <summary>
        /// Keeps the source items whose Id appears among the used ids, in source order. A repeated
        /// used id does not duplicate an item, and both lists must be non-null. The result holds
        /// the same objects as the source, so a flag set through one list shows in the other.
        /// </summary>
        public static IList<GaldaRixCategoryInfo> ConvertToGaldaRixCategoryInfo(IList<GaldaRixCategoryInfo> targetGaldaRixCategories, IList<long> UsedThreeDPICategories)
        {
            IList<GaldaRixCategoryInfo> result = new List<GaldaRixCategoryInfo>();
            foreach (GaldaRixCategoryInfo item in targetGaldaRixCategories)//从系统所有可能Category遍历，取得当前Family文件Category
            {
                bool currentAdd = false;
                // The scan does not stop at the first match, so each item costs one full pass over
                // the used ids.
                foreach (var currentId in UsedThreeDPICategories)
                {
                    if (item.Id == currentId)
                    {
                        currentAdd = true;
                    }
                }

                if (currentAdd)
                {
                    result.Add(item);
                }
            }
            return result;
        }
        /// <summary>
        /// The complement of ConvertToGaldaRixCategoryInfo: keeps the items whose Id is absent from
        /// the used ids, so the two results together always cover the whole source list.
        /// </summary>
        public static IList<GaldaRixCategoryInfo> GetGaldaRixLeftCategories(IList<GaldaRixCategoryInfo> targetGaldaRixCategories, IList<long> UsedThreeDPICategories)
        {
            IList<GaldaRixCategoryInfo> result = new List<GaldaRixCategoryInfo>();
            foreach (GaldaRixCategoryInfo item in targetGaldaRixCategories)
            {
                bool currentAdd = false;
                foreach (var currentId in UsedThreeDPICategories)
                {
                    if (item.Id == currentId)
                    {
                        currentAdd = true;
                    }
                }

                if (!currentAdd)
                {
                    result.Add(item);
                }
            }
            return result;
        }
        /// <summary>
        /// Marks in place every target whose Id matches an entry of the used list, and returns the
        /// same list object. Unmatched items keep their current flag, so earlier marks are never
        /// cleared.
        /// </summary>
        public static IList<GaldaRixCategoryInfo> ThreeDBIMetaWithAlreadyUsedWarnings(IList<GaldaRixCategoryInfo> targetGaldaRixCategories, IList<GaldaRixCategoryInfo> UsedThreeDPICategories)
        {
            foreach (var category in targetGaldaRixCategories)
            {
                bool currentAdd = false;
                foreach (var currentId in UsedThreeDPICategories)
                {
                    // Matching is by Id alone, so a used entry with a different CategoryName still
                    // marks the target.
                    if (category.Id == currentId.Id)
                    {
                        currentAdd = true;
                    }
                }

                if (currentAdd)
                {
                    category.AlreadyAddedCategoryWarning = Visibility.Visible;
                }
            }
            return targetGaldaRixCategories;
        }
        /// <summary>
        /// The same in-place marking as ThreeDBIMetaWithAlreadyUsedWarnings, but the used
        /// categories arrive as raw ids.
        /// </summary>
        public static IList<GaldaRixCategoryInfo> GetGaldaRixWithAlreadyUsedWarnings(IList<GaldaRixCategoryInfo> targetGaldaRixCategories, IList<long> UsedThreeDPICategories)
        {
            foreach (var category in targetGaldaRixCategories)
            {
                bool currentAdd = false;
                foreach (var currentId in UsedThreeDPICategories)
                {
                    if (category.Id == currentId)
                    {
                        currentAdd = true;
                    }
                }

                if (currentAdd)
                {
                    category.AlreadyAddedCategoryWarning = Visibility.Visible;
                }
            }
            return targetGaldaRixCategories;
        }

        /// <summary>
        /// Worked example: OST_Truss is in neither the 3D nor the 2D list and is not the rebar id,
        /// so it returns Truss. An id that fails all four tests returns Unknown.
        /// </summary>
        public static GaldaRixCategoryType GetGaldaRixCategoryType(long currentCategoryId)
        {
            if (IsThreeDCategory(currentCategoryId))
            {
                return GaldaRixCategoryType.ThreeD;
            }
            if (IsTwoDCategory(currentCategoryId))
            {
                return GaldaRixCategoryType.TwoD;
            }
            if (IsRebarCategory(currentCategoryId))
            {
                return GaldaRixCategoryType.Rebar;
            }
            if (IsTrussCategory(currentCategoryId))
            {
                return GaldaRixCategoryType.Truss;
            }
            return GaldaRixCategoryType.Unknown;

        }
        /// <summary>
        /// Linear search over a freshly built 3D list, so each classification allocates that list
        /// again.
        /// </summary>
        private static bool IsThreeDCategory(long currentCategoryId)
        {
            foreach (var item in GetThreeDBIMetaCategories())
            {
                if (item.Id == currentCategoryId)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// GetGaldaRixCategoryType reaches this test only after the 3D, 2D and rebar tests fail.
        /// </summary>
        private static bool IsTrussCategory(long currentCategoryId)
        {
            foreach (var item in GetTrussCategories())
            {
                if (item.Id == currentCategoryId)
                {
                    return true;
                }
            }
            return false;
        }

        private static bool IsTwoDCategory(long currentCategoryId)
        {
            foreach (var item in GetTwoDBIMetaCategories())
            {
                if (item.Id == currentCategoryId)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Rebar has no list of its own and is the single id tested between the 2D and truss
        /// checks.
        /// </summary>
        private static bool IsRebarCategory(long currentCategoryId)
        {
            return -2009013L == currentCategoryId; //2024-2-21  , Rebar 因为Revit里面的Category最新版才有
        }
    }
}
