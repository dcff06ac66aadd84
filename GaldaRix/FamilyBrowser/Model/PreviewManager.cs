/*
 * Builds a preview view inside a Revit family document, makes it the family's thumbnail, and can
 * save the family, a PNG image and its type catalog to a target folder. Execute drives the run. It
 * picks view settings from settings stored in the family, from per-category override lists or from
 * defaults, and moves the active view off views marked by earlier runs. Then, in one transaction,
 * it deletes those marked views, builds or reuses a view through SetupView and the Define helpers,
 * and applies the Hide helpers, which read their flags from GaldarixSettings. Views created in a
 * run are marked through GaldaRixStorage so the next run can find and delete them. The fields
 * categoryType and batchContext are set by Execute and read by later helpers, so those helpers
 * depend on Execute having run first on this instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using GaldaRix.Controls;
using GaldaRix.FamilyStorage;
using GaldaRix.Properties;
using GaldaRix.Settings;
using Microsoft.VisualBasic.FileIO;

namespace GaldaRix.FamilyBrowser.Model
{
    /// <summary>
    /// Owns an ImageExportOptions instance that each SaveExternalImage call reuses and Dispose
    /// releases. One instance can run Execute several times, but settings loaded from a family's
    /// storage with IsOverride set replace GaldarixSettings for every later call.
    /// </summary>
    internal class PreviewManager : IDisposable
    {
        /// <summary>
        /// Category whose elements SetupView hides or shows according to HideConnectors, both as a
        /// category and element by element.
        /// </summary>
        private const BuiltInCategory ConnectorCategory = BuiltInCategory.OST_ConnectorElem;
        /// <summary>
        /// Category of the calculation point elements that HideCalculationPoint hides.
        /// </summary>
        private const BuiltInCategory CalculationPointCategory = BuiltInCategory.OST_IOSRoomCalculationPoint;

        /// <summary>
        /// Set by each Execute from the owner family's category. HideAnnotationCategories reads it
        /// to choose permanent or temporary hiding, and ZoomView reads it to choose its zoom path.
        /// </summary>
        private GaldaRixCategoryType categoryType;
        /// <summary>
        /// Copied from the Execute argument. When true, HideAnnotationCategories hides and unhides
        /// categories permanently even for non-3D families, which otherwise only get temporary
        /// hiding.
        /// </summary>
        private bool batchContext;

        /// <summary>
        /// Created in SetDefaultOptions and changed by SaveExternalImage, which sets its file path
        /// and view list before each export.
        /// </summary>
        public ImageExportOptions ImageExportOptions { get; private set; }

        public GaldaRixSettings GaldarixSettings { get; set; }

        /// <summary>
        /// Loads settings from the cloud or from the local store, as loadFromCloud selects.
        /// </summary>
        public PreviewManager(bool loadFromCloud)
        {
            SetDefaultOptions(loadFromCloud);
        }

        /// <summary>
        /// Loads local settings through SetDefaultOptions and then discards them in favour of the
        /// given object. AutoSave is switched on in the caller's own settings object, so the caller
        /// sees that change too.
        /// </summary>
        public PreviewManager(GaldaRixSettings settings)
        {
            SetDefaultOptions(false);
            GaldarixSettings = settings;
            GaldarixSettings.BIMetageneralSettings.AutoSave = true;
        }

        /// <summary>
        /// Sets the fixed PNG export parameters and loads GaldarixSettings. Every other member
        /// reads its flags from that settings object, so it must be loaded before Execute runs.
        /// </summary>
        private void SetDefaultOptions(bool loadFromCloud)
        {
            ImageExportOptions = new ImageExportOptions();

            // Fits the image to the page.
            ImageExportOptions.ZoomType = ZoomFitType.FitToPage;

            // Exports the given set of views.
            ImageExportOptions.ExportRange = ExportRange.SetOfViews;

            // Exports the image as PNG.
            ImageExportOptions.HLRandWFViewsFileType = ImageFileType.PNG;

            // Exports the image as PNG.
            ImageExportOptions.ShadowViewsFileType = ImageFileType.PNG;

            // Exports the image at 150 DPI.
            ImageExportOptions.ImageResolution = ImageResolution.DPI_150;

            // Dimensions of the longest side of the exported image.
            ImageExportOptions.PixelSize = 500;

            // Direction of the longest side of the exported image.
            ImageExportOptions.FitDirection = FitDirectionType.Horizontal;

            if (loadFromCloud)
            {
                GaldarixSettings = XMLLoadManager.LoadCloudSettings();
            }
            else
            {
                GaldarixSettings = XMLLoadManager.LoadLocalSettings();

            }
        }

        // This is the main code executed when running the add-in.
        public Result Execute(Document targetFamilyDocument, string savePath, bool batchContext, bool canUseInternalOverrideSettings = false, bool isDocumentOpen = false)
        {
            // Only family documents have an owner family, which GetOwnerFamilyCategoryId reads
            // below. Any other document is reported as Failed rather than thrown.
            if (!targetFamilyDocument.IsFamilyDocument)
            {
                return Result.Failed;
            }

            this.batchContext = batchContext;

            View targetView = null;
            // The category id comes from the owner family, for example the id of OST_Doors for a
            // door family, and drives every later choice of view and settings.
            var categoryId = GetOwnerFamilyCategoryId(targetFamilyDocument);

            // A category id that is not a defined BuiltInCategory value stops the run with an
            // exception, before any transaction is opened.
            if (!IsValidBuiltInCategory(categoryId))
            {
                throw new Exception(Resources.CategoryNotSupported);
            }

            GaldaRixViewSettings currentViewSettings = null;

            // The category type decides which stored view settings apply. ThreeD uses the 3D
            // settings, TwoD, Annotation and Truss use the 2D settings, and every other type gets
            // a fresh default GaldaRixViewSettings.
            categoryType = GaldaRixCategoryInfo.GetGaldaRixCategoryType(categoryId);

            if (categoryType == GaldaRixCategoryType.ThreeD) // need to calculate the direction
            {
                // When allowed, settings stored inside the family are tried first. IsOverride only
                // decides whether the whole stored object replaces GaldarixSettings for this run
                // and later ones; the stored 3D view settings are taken either way when present.
                // Any failure while loading is swallowed, and the next sources are used.
                if (canUseInternalOverrideSettings)
                {
                    try
                    {
                        using (GaldaRixFamilySettingsStorage storage = new GaldaRixFamilySettingsStorage())
                        {
                            var galdarixSettings = storage.TryLoadSettings(targetFamilyDocument);
                            
                            if (galdarixSettings != null && galdarixSettings.IsOverride)
                            {
                                GaldarixSettings = galdarixSettings;
                            }

                            currentViewSettings = galdarixSettings?.GaldaRix3DViewSettings;
                        }
                    }
                    catch (Exception) { }
                }

                // Without stored view settings, the first entry in the override list whose
                // categories include this category wins. List order therefore sets priority when a
                // category appears in more than one entry.
                if (currentViewSettings == null)
                {
                    foreach (var item in GaldarixSettings.GaldaRix3DoverrideSettingsList)
                    {
                        int index = -1;
                        if (item.ContainsCategory(categoryId, out index))
                        {
                            currentViewSettings = item;
                            break;
                        }
                    }
                }

                // Last fallback: the general 3D view settings of GaldarixSettings.
                if (currentViewSettings == null)
                {
                    currentViewSettings = GaldarixSettings.GaldaRix3DViewSettings;
                }


            }
            else if (categoryType == GaldaRixCategoryType.TwoD ||
                 categoryType == GaldaRixCategoryType.Annotation ||
                 categoryType == GaldaRixCategoryType.Truss)
            {
                // Same stored-settings lookup as the 3D branch, but taking the 2D view settings.
                // This branch consults no per-category override list before falling back to the
                // general 2D settings.
                if (canUseInternalOverrideSettings)
                {
                    try
                    {
                        using (GaldaRixFamilySettingsStorage storage = new GaldaRixFamilySettingsStorage())
                        {
                            var galdarixSettings = storage.TryLoadSettings(targetFamilyDocument);

                            if (galdarixSettings != null && galdarixSettings.IsOverride)
                            {
                                GaldarixSettings = galdarixSettings;
                            }
                            currentViewSettings = galdarixSettings?.GaldaRix2DViewSettings;
                        }
                    }
                    catch (Exception) { }
                }

                if (currentViewSettings == null)
                {
                    currentViewSettings = GaldarixSettings.GaldaRix2DViewSettings;
                }

               

            }
            else
            {
                // Other category types get default view settings. SetupView may still return null
                // for them, and the check after SetupView turns that into an exception.
                currentViewSettings = new GaldaRixViewSettings();
            }
            // Runs before the transaction. It throws when an unmarked view already has the custom
            // view name, and it moves the active view off a marked view, because the marked views
            // are about to be deleted.
            ChangeActiveViewIfNecessary(targetFamilyDocument);

            // remove other created views
            var existingViews = GetGaldaRixViews(targetFamilyDocument);

            // OverwriteExistingFile lets SaveAs replace a family file of the same name that
            // already sits in savePath.
            SaveAsOptions saveAsOptions = new SaveAsOptions();
            saveAsOptions.OverwriteExistingFile = true;

            using (Transaction transaction = new Transaction(targetFamilyDocument, Resources.TransactionDefault))
            {
                transaction.Start();

                // Each delete is tried on its own, so a view that cannot be deleted is skipped and
                // the rest are still removed.
                foreach (var v in existingViews)
                {
                    try
                    {
                        targetFamilyDocument.Delete(v.Id);
                    }
                    catch
                    {
            
                    }
                }
                    
                    
                // Ids of the views that exist after the deletes and before SetupView. A view whose
                // id is missing here was created during SetupView and is marked below.
                var familyViewIds = new FilteredElementCollector(targetFamilyDocument).OfClass(typeof(View)).ToElementIds();
                targetView = SetupView(targetFamilyDocument, categoryType, currentViewSettings);

                // A null view means no suitable view was found or created, for example an
                // unhandled view type or a rebar family without a view that can serve as preview.
                // The exception leaves the transaction uncommitted, so its using block rolls it
                // back.
                if (targetView == null)
                    throw new Exception(Resources.ViewInvalidOrNull);

                // These four hide steps run on every view SetupView can return, including the
                // early-returned rebar, 2D and annotation views that skip SetupView's own hide
                // rules.
                HideCalculationPoint(targetView);
                HideInvisibleLines(targetView);
                HideTextNotes(targetFamilyDocument, targetView);
                HideSubCategories(targetView);

               
                // Set the created view as preview.
                DocumentPreviewSettings previewSettings = targetFamilyDocument.GetDocumentPreviewSettings();
                
                // A view that Revit does not accept as a preview is still used for the image
                // export, but the family keeps its previous preview view.
                if (previewSettings.IsViewIdValidForPreview(targetView.Id))
                {
                    previewSettings.PreviewViewId = targetView.Id;
                    saveAsOptions.PreviewViewId = targetView.Id;
                }
                
             
                // Asks Revit to refresh the preview from the chosen view.
                previewSettings.ForceViewUpdate(true);

                // A view made by this run is marked so that the next run finds it in
                // GetGaldaRixViews and deletes it before building a fresh one. A view of the
                // family's own that was reused is left unmarked, so it stays.
                using (GaldaRix.Managers.GaldaRixStorage storage = new Managers.GaldaRixStorage())
                {
                    if (!familyViewIds.Contains(targetView.Id))
                        storage.SetGaldaRixView(targetView, true);
                }
                
                transaction.Commit();
            }

            // With a save path, the family goes to that folder under its current file name, for
            // example Door.rfa saved as savePath\Door.rfa. The image and the catalog follow the
            // new path.
            if (!string.IsNullOrWhiteSpace(savePath))
            {
               
                string newFamilyFile = savePath + "\\" + Path.GetFileName(targetFamilyDocument.PathName);
                string oldFamilyFile = targetFamilyDocument.PathName;

               
                // An open document is saved in place rather than copied, yet the image and the
                // catalog are still written next to newFamilyFile in savePath.
                if (isDocumentOpen)
                {
                    targetFamilyDocument.Save();
                }
                else
                {
                    // Save the family document with the created view.
                    targetFamilyDocument.SaveAs(newFamilyFile, saveAsOptions);
                }
                
                SaveExternalImage(targetFamilyDocument, newFamilyFile, targetView);

                // The catalog copy uses the path captured before SaveAs, because SaveAs points the
                // document at the new file.
                SaveCatalogTextFile(oldFamilyFile, newFamilyFile);
            }
            else
            {                
                // Without a save path, nothing is saved, and the image is written beside the
                // family's current file.
                SaveExternalImage(targetFamilyDocument, targetFamilyDocument.PathName, targetView);
            }

           


            // Errors after the family check surface as exceptions, not as Failed.
            return Result.Succeeded;
        }

        /// <summary>
        /// The cast itself does not check the value, so Enum.IsDefined is what rejects ids that
        /// match no BuiltInCategory member.
        /// </summary>
        public static bool IsValidBuiltInCategory(long categoryId)
        {
            return Enum.IsDefined(typeof(BuiltInCategory), (BuiltInCategory)categoryId); 
        }

        private static long GetOwnerFamilyCategoryId(Document document)
        {
            // IntegerValue is widened to long to match IsValidBuiltInCategory. This needs a family
            // document whose owner family has a category.
            return document.OwnerFamily.FamilyCategory.Id.IntegerValue; 
        }

        /// <summary>
        /// Makes the view active and zooms it to fit. For non-3D views, the fitted rectangle is
        /// then widened along its diagonal at each end by ViewExpansion percent of half the
        /// diagonal.
        /// </summary>
        private void ZoomView(Document targetFamilyDocument, View targetView)
        {
            if (targetView != null)
            {

                if (categoryType == GaldaRixCategoryType.ThreeD)
                {
                    // The 3D path only zooms to fit, with no expansion.
                    UIDocument uiDoc = new UIDocument(targetFamilyDocument);
                    uiDoc.ActiveView = targetView;

                    Autodesk.Revit.UI.UIView uiView = targetView.GetCorrespondingUIView();
                   
                    // A view with no open UI window has no UIView, so there is nothing to zoom.
                    if (uiView == null)
                        return;

                    uiView.ZoomToFit();
                }
                else
                {
                    UIDocument uidoc = new UIDocument(targetFamilyDocument);
                    uidoc.ActiveView = targetView;

                    Autodesk.Revit.UI.UIView uiView = targetView.GetCorrespondingUIView();

                    if (uiView != null)
                    {
                        uiView.ZoomToFit();

                        IList<XYZ> corners = uiView.GetZoomCorners();

                        // Diagonal from the first zoom corner to the second. Both corners are
                        // pushed outward along this direction.
                        XYZ boundCord = corners[1].Subtract(corners[0]);

                        // Worked example: a diagonal of length 10 gives a half length of 5. If
                        // ViewExpansion / 100 comes to 0.2, expansion is 1, so each corner moves 1
                        // unit outward and the diagonal grows to 12.
                        double expansion = boundCord.Multiply(0.5).GetLength()
                                        * (GaldarixSettings.BIMetageneralSettings.ViewExpansion / 100);

                        var normal = boundCord.Normalize();

                        var max = corners[1].Add(normal.Multiply(expansion));
                        var min = corners[0].Subtract(normal.Multiply(expansion));

                        uiView.ZoomAndCenterRectangle(min, max);
                    }


                }





            }

        }

        /// <summary>
        /// Locks a 3D view's orientation when Lock3dView is on and Revit allows it; a view that
        /// cannot be locked is left as it is. Errors are swallowed, so a failed lock or unlock does
        /// not stop the run.
        /// </summary>
        private void LockViewIf3D(View targetView)
        {
            try
            {
                if (GaldarixSettings.BIMetageneralSettings.Lock3dView &&
                    targetView is View3D view3D)
                {
                    if (view3D.CanBeLocked())
                    {
                        // SaveOrientationAndLock keeps the orientation the view has at this
                        // moment, which is why SetupView calls OrientViewIf3D before this method.
                        view3D.SaveOrientationAndLock(); 
                    }
                }
                // With Lock3dView off, a view left locked by an earlier run is unlocked.
                else if (targetView is View3D unlockableView3D && 
                    unlockableView3D.CanBeLocked())
                {
                    unlockableView3D.Unlock();
                }
            }
            catch
            {

            }
           
        }

        /// <summary>
        /// Turns a 3D view toward one of eight corner directions. It keeps the sizes of the current
        /// forward vector's components and only chooses their signs.
        /// </summary>
        private void OrientViewIf3D(View targetView, GaldaRixViewSettings currentViewSettings)
        {
            if (targetView is View3D)
            {
                View3D targetView3D = targetView as View3D;

                // Default is South West Top
                // Forward is looking towards (opposite of the Sun direction

                var forward = targetView3D.GetOrientation().ForwardDirection;

                // Worked example: a forward of (0.577, 0.577, -0.577) gives fx = fy = fz = 0.577.
                // TopFrontRight then yields (-0.577, 0.577, -0.577), and BottomFrontRight gives
                // the same with a positive Z.
                double fx = Math.Abs(forward.X);
                double fy = Math.Abs(forward.Y);
                double fz = Math.Abs(forward.Z);

                XYZ newViewDirection = null;

                switch (currentViewSettings.GaldarixViewType)
                {
                    // The Top cases all use -fz and the Bottom cases +fz; the X and Y signs select
                    // the corner.
                    case GaldaRixViewType.TopFrontRight:
                        newViewDirection = new XYZ(-fx, fy, -fz);
                        break;

                    case GaldaRixViewType.TopRightBack:
                        newViewDirection = new XYZ(-fx, -fy, -fz);
                        break;

                    case GaldaRixViewType.TopBackLeft:
                        newViewDirection = new XYZ(fx, -fy, -fz);
                        break;

                    case GaldaRixViewType.TopLeftFront:
                        newViewDirection = new XYZ(fx, fy, -fz);
                        break;


                    case GaldaRixViewType.BottomFrontRight:
                        newViewDirection = new XYZ(-fx, fy, fz);
                        break;

                    case GaldaRixViewType.BottomRightBack:
                        newViewDirection = new XYZ(-fx, -fy, fz);
                        break;

                    case GaldaRixViewType.BottomBackLeft:
                        newViewDirection = new XYZ(fx, -fy, fz);
                        break;

                    case GaldaRixViewType.BottomLeftFront:
                        newViewDirection = new XYZ(fx, fy, fz);
                        break;
                }


                // For a view type with no case here, newViewDirection stays null and the view keeps
                // its orientation.
                if (newViewDirection != null)
                    targetView3D.OrientTo(newViewDirection);
                try
                {
                    // A failure to store the orientation is ignored, and the view keeps the
                    // orientation OrientTo gave it.
                    targetView3D.SaveOrientation(); // for backup
                }
                catch (Exception)
                {

                   
                }



            }
        }

        /// <summary>
        /// Chooses or creates the preview view from the Revit category type and the GaldaRix
        /// category type, then styles it. Rebar, 2D and annotation families return early and skip
        /// the crop, display, silhouette and hide rules below. Every other case that yields a view
        /// passes through those rules and ends with orientation and locking.
        /// </summary>
        private View SetupView(Document targetFamilyDocument, GaldaRixCategoryType galdarixCatType, GaldaRixViewSettings currentGaldarixViewSettings)
        {
            View targetView = null;

            // Category of the Owner Family is known:
            CategoryType targetFamilyCategoryType = targetFamilyDocument.OwnerFamily.FamilyCategory.CategoryType;

            if (targetFamilyCategoryType == CategoryType.Model ||
                targetFamilyCategoryType == CategoryType.AnalyticalModel)
            {
                if (galdarixCatType == GaldaRixCategoryType.Rebar)
                {
                    // Rebar uses an existing view as found, so it is never marked and never
                    // deleted by a later run.
                    targetView = DefineRebar3DView(targetFamilyDocument);
                    return targetView;
                }
                else if (galdarixCatType == GaldaRixCategoryType.Truss)
                {
                    // AvoidRealistic changes the settings object itself, which may be the shared
                    // 2D settings held by GaldarixSettings. The change therefore stays for later
                    // runs that use the same object.
                    AvoidRealistic(currentGaldarixViewSettings);
                    targetView = DefinePlanView(targetFamilyDocument);
                }
                else if (galdarixCatType == GaldaRixCategoryType.TwoD)
                {
                    targetView = DefinePlanView(targetFamilyDocument);

                    // HideAnnotationCategories returns the view it worked on. That is the
                    // document's first view when DefinePlanView returned null, and null when the
                    // document has no view.
                    View targetViewPlan = HideAnnotationCategories(targetFamilyDocument, targetView);

                    if (targetViewPlan != null)
                    {
                        // Any failure in these styling steps is swallowed, so the plan is returned
                        // even when only part of the styling was applied.
                        try
                        {
                            TurnOnProjectVisibility(targetViewPlan);
                            SetScale(targetViewPlan, currentGaldarixViewSettings);
                            HideFlipControls(targetViewPlan);

                            if (targetViewPlan.CanModifyDetailLevel())
                            {
                                targetViewPlan.DetailLevel = currentGaldarixViewSettings.DetailLevel;
                            }

                            if (targetViewPlan.CanModifyDisplayStyle())
                            {
                                AvoidRealistic(currentGaldarixViewSettings);
                                targetViewPlan.DisplayStyle = currentGaldarixViewSettings.DisplayStyle;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    return targetViewPlan;
                }
                else
                {
                    // A view type with no case here leaves targetView null. That leads to the null
                    // return below and to the exception in Execute.
                    switch (currentGaldarixViewSettings.GaldarixViewType)
                    {
                        case GaldaRixViewType.TopFrontRight:
                            targetView = Define3dView(targetFamilyDocument);
                            break;
                        case GaldaRixViewType.TopRightBack:
                            targetView = Define3dView(targetFamilyDocument);
                            break;
                        case GaldaRixViewType.TopBackLeft: 
                            targetView = Define3dView(targetFamilyDocument);
                            break;
                        case GaldaRixViewType.TopLeftFront:
                            targetView = Define3dView(targetFamilyDocument);
                            break;

                        case GaldaRixViewType.FloorPlan:
                            targetView = DefinePlanView(targetFamilyDocument);
                            break;

                        case GaldaRixViewType.FrontElevation:
                            // Each elevation case passes the ViewDirection that an existing family
                            // elevation must match. DefineElevationView throws if none does.
                            targetView = DefineElevationView(targetFamilyDocument, new XYZ(0, -1, 0));
                            break;

                        case GaldaRixViewType.BackElevation:
                            targetView = DefineElevationView(targetFamilyDocument, new XYZ(0, 1, 0));
                            break;

                        case GaldaRixViewType.RightElevation:
                            targetView = DefineElevationView(targetFamilyDocument, new XYZ(1, 0, 0));
                            break;

                        case GaldaRixViewType.LeftElevation: 
                            targetView = DefineElevationView(targetFamilyDocument, new XYZ(-1, 0, 0));
                            break;

                        case GaldaRixViewType.BottomFrontRight: 
                            targetView = Define3dView(targetFamilyDocument);
                            break;

                        case GaldaRixViewType.BottomRightBack:
                            targetView = Define3dView(targetFamilyDocument);
                            break;
                        case GaldaRixViewType.BottomBackLeft:
                            targetView = Define3dView(targetFamilyDocument);
                            break;
                        case GaldaRixViewType.BottomLeftFront:
                            targetView = Define3dView(targetFamilyDocument);
                            break;
                    }
                }
            }
            else if (targetFamilyDocument.OwnerFamily.FamilyCategory.CategoryType == CategoryType.Annotation)
            {
                // Annotation families use the active view or the first view as found, not a copy,
                // so that view is never marked and stays after later runs.
                targetView = DefineSheetView(targetFamilyDocument);

                TurnOnProjectVisibility(targetView);
                SetScale(targetView, currentGaldarixViewSettings);
                HideFlipControls(targetView);
                return targetView;
            }
            else
            {
                // A category type other than model, analytical model or annotation only throws
                // when the GaldaRix type is Unknown. Otherwise targetView stays null and null is
                // returned.
                if (galdarixCatType == GaldaRixCategoryType.Unknown)
                    throw new Exception(Resources.CategoryNotSupported);
            }

            if (targetView == null)
                return null;

            // From here on, the steps apply to every remaining model and truss view: plan,
            // elevation or 3D.
            SetScale(targetView, currentGaldarixViewSettings);

            // The crop region is switched off so it does not clip the family content in the
            // preview.
            targetView.CropBoxVisible = false;
            targetView.CropBoxActive = false;

            if (targetView.CanModifyDetailLevel())
            {
                targetView.DetailLevel = currentGaldarixViewSettings.DetailLevel;
            }

            if (targetView.CanModifyDisplayStyle())
            {
                targetView.DisplayStyle = currentGaldarixViewSettings.DisplayStyle;

                // Realistic is shown with edges instead. The settings value itself is not changed
                // here.
                if (currentGaldarixViewSettings.DisplayStyle == DisplayStyle.Realistic)
                {
                    targetView.DisplayStyle = DisplayStyle.RealisticWithEdges;
                }
            }

            TurnOnProjectVisibility(targetView);

            // Silhouettes        
            Element element = new FilteredElementCollector(targetFamilyDocument).OfClass(typeof(GraphicsStyle)).ToList().FirstOrDefault();


            if (element != null)
            {
                ViewDisplayModel viewDisplayModel = targetView.GetViewDisplayModel();

                SmoothLines(viewDisplayModel);

                viewDisplayModel.EnableSilhouettes = false;
                viewDisplayModel.SilhouetteEdgesGStyleId = element.Id;

                // SmoothLines and the silhouette changes only reach the view through this call.
                targetView.SetViewDisplayModel(viewDisplayModel);
            }


            // Category and element hiding only runs where graphics overrides are allowed. Category
            // ids go into toHideIds and toUnhideIds and are applied together after all the
            // element-level steps.
            if (targetView.AreGraphicsOverridesAllowed())
            {
                EnableGradientBackground(targetView, currentGaldarixViewSettings);
                HideFlipControls(targetView);
                HideOrUnhideImportedCategories(targetView);
                HideAnnotationCategories(targetFamilyDocument, targetView);
                
                // Hide Connectors:
                IList<ElementId> toUnhideIds = new List<ElementId>();
                IList<ElementId> toHideIds = new List<ElementId>();


                // Connector instances are hidden or shown one by one as well as by category. After
                // the permanent hide, ForceHideWhenNotHidden temporarily hides any connector that
                // is still visible.
                IList<ElementId> extraIds = new FilteredElementCollector(targetFamilyDocument)
                                                            .OfCategory(ConnectorCategory)
                                                            .WhereElementIsNotElementType()
                                                            .ToElementIds()
                                                            .ToList(); // connectors to hide explicitly;


                if (GaldarixSettings.BIMetageneralSettings.HideConnectors)
                {
                    toHideIds.Add(new ElementId(ConnectorCategory));

                    if (extraIds.Count > 0)
                    {
                        targetView.HideElements(extraIds);
                        ForceHideWhenNotHidden(targetView, extraIds);

                    }
                }
                else
                {
                    toUnhideIds.Add(new ElementId(ConnectorCategory));

                    if (extraIds.Count > 0)
                    {
                        targetView.UnhideElements(extraIds);
                    }
                }
                

                // HIDE OR UNHIDE HOST ELEMENTS (Physic Elements)
                if (GaldarixSettings.BIMetageneralSettings.HideHostElements)
                {
                    // Walls, floors, roofs, ceilings and cornices are hidden here as categories
                    // and below as elements.
                    toHideIds.Add(new ElementId(BuiltInCategory.OST_Walls));
                    toHideIds.Add(new ElementId(BuiltInCategory.OST_Floors));
                    toHideIds.Add(new ElementId(BuiltInCategory.OST_Roofs));
                    toHideIds.Add(new ElementId(BuiltInCategory.OST_Ceilings));
                    toHideIds.Add(new ElementId(BuiltInCategory.OST_Cornices));
                    // Hide Ceiling, Roof, Cornices, Floor and Wall

                    LogicalOrFilter categoryFilter =
                        new LogicalOrFilter(new List<ElementFilter>
                        {
                            new ElementCategoryFilter(BuiltInCategory.OST_Walls),
                            new ElementCategoryFilter(BuiltInCategory.OST_Floors),
                            new ElementCategoryFilter(BuiltInCategory.OST_Roofs),
                            new ElementCategoryFilter(BuiltInCategory.OST_Ceilings),
                            new ElementCategoryFilter(BuiltInCategory.OST_Cornices)
                        });


                    // The same host categories are also hidden element by element, with a
                    // temporary hide for any element that remains visible.
                    IList<ElementId> extraIdsPhysic = new FilteredElementCollector(targetFamilyDocument)
                                                                .WherePasses(categoryFilter)
                                                                .ToElementIds().ToList();

                    if (extraIdsPhysic.Count > 0)
                    {
                        targetView.HideElements(extraIdsPhysic);
                        ForceHideWhenNotHidden(targetView, extraIdsPhysic);
                    }

                    Parameter foldingParameter = targetFamilyDocument.OwnerFamily.get_Parameter(BuiltInParameter.FAMILY_ALWAYS_VERTICAL);
                    // When the owner family's FAMILY_ALWAYS_VERTICAL parameter is an integer equal
                    // to 5, the first GenericForm in the document is hidden as well.
                    if (foldingParameter != null && foldingParameter.StorageType == StorageType.Integer && foldingParameter.AsInteger() == 5)
                    {
                        var roomFormId = new FilteredElementCollector(targetFamilyDocument).OfClass(typeof(GenericForm)).ToElementIds().ToList().FirstOrDefault();

                        if (roomFormId != null)
                        {
                            targetView.HideElements(new List<ElementId>() { roomFormId });
                            ForceHideWhenNotHidden(targetView, new List<ElementId>() { roomFormId });

                        }
                    }
                }
                else
                {
                    toUnhideIds.Add(new ElementId(BuiltInCategory.OST_Walls));
                    toUnhideIds.Add(new ElementId(BuiltInCategory.OST_Floors));
                    toUnhideIds.Add(new ElementId(BuiltInCategory.OST_Roofs));
                    toUnhideIds.Add(new ElementId(BuiltInCategory.OST_Ceilings));
                    toHideIds.Add(new ElementId(BuiltInCategory.OST_Cornices));

                    LogicalOrFilter categoryFilter =
                        new LogicalOrFilter(new List<ElementFilter>
                        {
                            new ElementCategoryFilter(BuiltInCategory.OST_Walls),
                            new ElementCategoryFilter(BuiltInCategory.OST_Floors),
                            new ElementCategoryFilter(BuiltInCategory.OST_Roofs),
                            new ElementCategoryFilter(BuiltInCategory.OST_Ceilings),
                        });

                    // Showing host elements reverses the element-level hide for walls, floors,
                    // roofs and ceilings.
                    IList<ElementId> extraIdsPhysic = new FilteredElementCollector(targetFamilyDocument)
                                                                .WherePasses(categoryFilter)
                                                                .ToElementIds().ToList();

                    if (extraIdsPhysic.Count > 0)
                    {
                        targetView.UnhideElements(extraIdsPhysic);
                    }

                    Parameter foldingParameter = targetFamilyDocument.OwnerFamily.get_Parameter(BuiltInParameter.FAMILY_ALWAYS_VERTICAL);
                    if (foldingParameter != null && foldingParameter.StorageType == StorageType.Integer && foldingParameter.AsInteger() == 5)
                    {
                        var roomFormId = new FilteredElementCollector(targetFamilyDocument).OfClass(typeof(GenericForm)).ToElementIds().ToList().FirstOrDefault();

                        if (roomFormId != null)
                        {
                            targetView.UnhideElements(new List<ElementId>() { roomFormId });
                        }
                    }
                }

                if (GaldarixSettings.BIMetageneralSettings.HideVoidElemens)
                {
                    ElementClassFilter classFilter = new ElementClassFilter(typeof(GenericForm));

                    // A GenericForm with IsSolid false is a void form. Only those are hidden here;
                    // solids are left alone.
                    var voidElements = new FilteredElementCollector(targetFamilyDocument).WherePasses(classFilter).Cast<GenericForm>().Where(e => !e.IsSolid).ToList();

                    if (voidElements.Count > 0)
                    {
                        IList<ElementId> voidIds = new List<ElementId>();

                        foreach (var v in voidElements)
                            voidIds.Add(v.Id);

                        targetView.HideElements(voidIds);

                        ForceHideWhenNotHidden(targetView, voidIds);
                    }
                }
                else
                {
                    ElementClassFilter classFilter = new ElementClassFilter(typeof(GenericForm));

                    // Unhiding voids clears an element-level hide that a reused view may still
                    // carry.
                    var voidElements = new FilteredElementCollector(targetFamilyDocument).WherePasses(classFilter).Cast<GenericForm>().Where(e => !e.IsSolid).ToList();

                    if (voidElements.Count > 0)
                    {
                        IList<ElementId> voidIds = new List<ElementId>();

                        foreach (var v in voidElements)
                            voidIds.Add(v.Id);

                        targetView.UnhideElements(voidIds);
                    }
                }

                if (GaldarixSettings.BIMetageneralSettings.HideLightSources)
                {
                    toHideIds.Add(new ElementId(BuiltInCategory.OST_LightingFixtureSource));

                    // Light source elements are hidden one by one as well as through their
                    // category.
                    var lightElementsIds = new FilteredElementCollector(targetFamilyDocument)
                                                            .OfCategory(BuiltInCategory.OST_LightingFixtureSource)
                                                            .WhereElementIsNotElementType()
                                                            .ToElementIds().ToList();

                    if (lightElementsIds.Count > 0)
                    {
                        targetView.HideElements(lightElementsIds);
                        ForceHideWhenNotHidden(targetView, lightElementsIds);
                    }


                }
                else
                {
                    toUnhideIds.Add(new ElementId(BuiltInCategory.OST_LightingFixtureSource));

                    var lightElementsIds = new FilteredElementCollector(targetFamilyDocument)
                                                            .OfCategory(BuiltInCategory.OST_LightingFixtureSource)
                                                            .WhereElementIsNotElementType()
                                                            .ToElementIds().ToList();

                    if (lightElementsIds.Count > 0)
                    {
                        targetView.UnhideElements(lightElementsIds);
                    }
                }

                

                // Hides are applied before unhides, so an id placed in both lists ends up visible.
                // Ids whose category cannot be hidden in this view are skipped.
                foreach (ElementId id in toHideIds)
                {
                    if (targetView.CanCategoryBeHidden(id))
                        targetView.SetCategoryHidden(id, true);
                }

                foreach (ElementId id in toUnhideIds)
                {
                    if (targetView.CanCategoryBeHidden(id))
                        targetView.SetCategoryHidden(id, false);
                }
            }

            // Orientation comes before locking, because LockViewIf3D keeps the orientation the
            // view has at that moment.
            OrientViewIf3D(targetView, currentGaldarixViewSettings);
            LockViewIf3D(targetView);

            return targetView;
        }

        /// <summary>
        /// Replaces both realistic styles with ShadingWithEdges in the settings object itself.
        /// Other styles are left unchanged.
        /// </summary>
        private static void AvoidRealistic(GaldaRixViewSettings currentGaldarixViewSettings)
        {
            if (currentGaldarixViewSettings.DisplayStyle == DisplayStyle.Realistic ||
                currentGaldarixViewSettings.DisplayStyle == DisplayStyle.RealisticWithEdges)
            {
                currentGaldarixViewSettings.DisplayStyle = DisplayStyle.ShadingWithEdges;
            }
        }

        /// <summary>
        /// Maps the scale setting to the view's 1:N scale, for example MetricFifty to 50, meaning
        /// 1:50. A value with no case leaves the scale as it is. A view that rejects the scale is
        /// also left unchanged, because the error is swallowed.
        /// </summary>
        private static void SetScale(View targetView, GaldaRixViewSettings currentGaldarixSettings)
        {
            try
            {
                switch (currentGaldarixSettings.GaldaRixScale)
                {
                    case GaldaRixScale.One:
                        targetView.Scale = 1;
                        break;
                    case GaldaRixScale.Two:
                        targetView.Scale = 2;
                        break;
                    case GaldaRixScale.Four:
                        targetView.Scale = 4;
                        break;
                    case GaldaRixScale.MetricFive:
                        targetView.Scale = 5;
                        break;
                    case GaldaRixScale.Eight:
                        targetView.Scale = 8;
                        break;
                    case GaldaRixScale.MetricTen:
                        targetView.Scale = 10;
                        break;
                    case GaldaRixScale.Twelve:
                        targetView.Scale = 12;
                        break;
                    case GaldaRixScale.Sixteen:
                        targetView.Scale = 16;
                        break;
                    case GaldaRixScale.MetricTwenty:
                        targetView.Scale = 20;
                        break;
                    case GaldaRixScale.Twentyfour:
                        targetView.Scale = 24;
                        break;
                    case GaldaRixScale.MetricTwentyFive:
                        targetView.Scale = 25;
                        break;
                    case GaldaRixScale.Thirtytwo:
                        targetView.Scale = 32;
                        break;
                    case GaldaRixScale.FortyEight:
                        targetView.Scale = 48;
                        break;
                    case GaldaRixScale.MetricFifty:
                        targetView.Scale = 50;
                        break;
                    case GaldaRixScale.SixtyFour:
                        targetView.Scale = 64;
                        break;
                    case GaldaRixScale.NinetySix:
                        targetView.Scale = 96;
                        break;
                    case GaldaRixScale.MetricOneHundred:
                        targetView.Scale = 100;
                        break;
                    case GaldaRixScale.OneHundredTwenty:
                        targetView.Scale = 120;
                        break;
                    case GaldaRixScale.OneHundredTwentyEight:
                        targetView.Scale = 128;
                        break;
                    case GaldaRixScale.OneHundredNinetyTwo:
                        targetView.Scale = 192;
                        break;
                    case GaldaRixScale.MetricTwoHundred:
                        targetView.Scale = 200;
                        break;
                    case GaldaRixScale.TwoHundredForty:
                        targetView.Scale = 240;
                        break;
                    case GaldaRixScale.TwoHundredFiftySix:
                        targetView.Scale = 256;
                        break;
                    case GaldaRixScale.ThreeHundredSixty:
                        targetView.Scale = 360;
                        break;
                    case GaldaRixScale.ThreeHundredEightyFour:
                        targetView.Scale = 384;
                        break;
                    case GaldaRixScale.FourHundredEighty:
                        targetView.Scale = 480;
                        break;
                    case GaldaRixScale.MetricFiveHundred:
                        targetView.Scale = 500;
                        break;
                    case GaldaRixScale.SixHundred:
                        targetView.Scale = 600;
                        break;
                    case GaldaRixScale.SevenHundredTwenty:
                        targetView.Scale = 720;
                        break;
                    case GaldaRixScale.SevenHundredSixtyEight:
                        targetView.Scale = 768;
                        break;
                    case GaldaRixScale.NineHundredSixty:
                        targetView.Scale = 960;
                        break;
                    case GaldaRixScale.MetricOneThousand:
                        targetView.Scale = 1000;
                        break;
                    case GaldaRixScale.TwelveHundred:
                        targetView.Scale = 1200;
                        break;
                    case GaldaRixScale.NineteenHundredTwenty:
                        targetView.Scale = 1920;
                        break;
                    case GaldaRixScale.MetricTwentyHundred:
                        targetView.Scale = 2000;
                        break;
                    case GaldaRixScale.TwentyFourHundred:
                        targetView.Scale = 2400;
                        break;
                    case GaldaRixScale.ThirtySixHundred:
                        targetView.Scale = 3600;
                        break;
                    case GaldaRixScale.FortyEightHundred:
                        targetView.Scale = 4800;
                        break;
                    case GaldaRixScale.MetricFifyHundred:
                        targetView.Scale = 5000;
                        break;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Returns the active view, or the first View from the collector when there is no active
        /// view, after applying the annotation hiding and project visibility settings. Returns null
        /// when the document has no view.
        /// </summary>
        private View DefineSheetView(Document targetFamilyDocument)
        {
            View targetView = targetFamilyDocument.ActiveView;

            if (targetView == null)
            {
                var firstView = new FilteredElementCollector(targetFamilyDocument).OfClass(typeof(View)).FirstOrDefault();

                if (firstView != null)
                {
                    targetView = firstView as View;
                }
            }

            if (targetView == null)
            {
                return null;
            }
            
            HideAnnotationCategories(targetFamilyDocument, targetView);
            TurnOnProjectVisibility(targetView);

            return targetView;
        }


        /// <summary>
        /// Finds a plan for the preview in three steps: an existing view with the custom name, then
        /// a renamed duplicate of the first plan view, then the first view in the document.
        /// </summary>
        private View DefinePlanView(Document targetFamilyDocument )
        {
            View viewPlan = null;
            var customViewPlan = new FilteredElementCollector(targetFamilyDocument).
                OfCategory(BuiltInCategory.OST_Views).OfClass(typeof(View)).Where(v => v.Name == GaldarixSettings.BIMetageneralSettings.CustomViewName).FirstOrDefault();

            // Execute throws on an unmarked view with this name and deletes the marked ones
            // beforehand, so a match here is a marked view whose delete did not succeed.
            if (customViewPlan != null)
            {
                return customViewPlan as View;
            }

            var firstViewPlan = new FilteredElementCollector(targetFamilyDocument).OfClass(typeof(ViewPlan)).
                    Cast<View>().FirstOrDefault(); // try to duplicate the first

            if (firstViewPlan != null)
            {
                try
                {
                    // If the rename fails after the duplicate succeeds, the duplicate is kept
                    // under the name Revit gave it. It is still new, so Execute marks it.
                    ElementId viewPlanId = firstViewPlan.Duplicate(ViewDuplicateOption.Duplicate);
                    viewPlan = targetFamilyDocument.GetElement(viewPlanId) as View;
                    viewPlan.Name = GaldarixSettings.BIMetageneralSettings.CustomViewName;
                }
                catch (Exception)
                {


                }
            }

            if (viewPlan == null)
            {
                // The last fallback is an existing view, which may not be a plan. Execute does not
                // mark it, because it existed before SetupView.
                viewPlan = new FilteredElementCollector(targetFamilyDocument)
                    .OfCategory(BuiltInCategory.OST_Views)
                    .OfClass(typeof(View))
                    .ToList()
                    .FirstOrDefault() as View;
            }
            
            return viewPlan;
        }

        /// <summary>
        /// Duplicates the family elevation whose view direction matches and gives the copy the
        /// custom view name. The original elevation is returned when duplication fails.
        /// </summary>
        private View DefineElevationView(Document targetFamilyDocument, XYZ viewDirection)
        {
            View viewElev = null;

            // ViewDirection is compared with IsAlmostEqualTo, so small numeric differences in the
            // stored direction still match.
            var oViewElev = new FilteredElementCollector(targetFamilyDocument).
                OfCategory(BuiltInCategory.OST_Views).OfClass(typeof(View)).Cast<View>()
                .Where(v => v.ViewType == ViewType.Elevation && v.ViewDirection.IsAlmostEqualTo(viewDirection)).FirstOrDefault();


            if (oViewElev == null)
            {
                throw new Exception(Resources.ElevationInvalid);
            }

            try
            {
                // As in DefinePlanView, a failed rename after a successful duplicate keeps the
                // copy under Revit's name.
                ElementId viewElevId = oViewElev.Duplicate(ViewDuplicateOption.Duplicate);
                viewElev = targetFamilyDocument.GetElement(viewElevId) as View;
                viewElev.Name = GaldarixSettings.BIMetageneralSettings.CustomViewName;
            }
            catch (Exception)
            {
            }

            if (viewElev == null)
            {
                // The original elevation already existed, so Execute does not mark it and later
                // runs leave it in place, together with the styling applied to it.
                viewElev = oViewElev;
            }

            return viewElev;

        }


        /// <summary>
        /// Reuses a 3D view that has the custom view name, or creates an isometric view from the
        /// first three-dimensional view family type and names it.
        /// </summary>
        private View Define3dView(Document targetFamilyDocument)
        {
            var vft3d = new FilteredElementCollector(targetFamilyDocument)
                    .OfClass(typeof(ViewFamilyType))
                                .Where(e => e is ViewFamilyType)
                                .Cast<ViewFamilyType>()
                                .Where(vf => vf.ViewFamily == ViewFamily.ThreeDimensional).FirstOrDefault();

            // The lookup is limited to 3D views, so a plan or elevation with the same name is not
            // reused here.
            var viewExists = new FilteredElementCollector(targetFamilyDocument)
                .OfCategory(BuiltInCategory.OST_Views).OfClass(typeof(View3D)).Where(v => v.Name == GaldarixSettings.BIMetageneralSettings.CustomViewName).FirstOrDefault();

            View view3D = null;

            if (viewExists == null)
            {
                // A newly created view is absent from the ids Execute captured, so Execute marks
                // it for deletion by the next run.
                view3D = View3D.CreateIsometric(targetFamilyDocument, vft3d.Id);
                view3D.Name = GaldarixSettings.BIMetageneralSettings.CustomViewName;
            }
            else
            {
                view3D = viewExists as View;
            }

            return view3D;
        }

        /// <summary>
        /// Returns the first non-template view that Revit accepts as a preview, after hiding its
        /// annotation and imported categories. A 3D view is also oriented with the general 3D
        /// settings, not the per-category ones, and locked. Returns null when no view qualifies.
        /// </summary>
        private View DefineRebar3DView(Document targetFamilyDocument)
        {
            IList<View> views = new FilteredElementCollector(targetFamilyDocument).OfClass(typeof(View)).Cast<View>().Where(v => !v.IsTemplate).ToList();

            if (views.Count > 0)
            {
                foreach (View v in views)
                {
                    // Preview validity is checked view by view, because Revit accepts only some
                    // views as a family preview.
                    if (v != null && targetFamilyDocument.GetDocumentPreviewSettings().IsViewIdValidForPreview(v.Id))
                    {
                        v.AreAnnotationCategoriesHidden = true;
                        HideOrUnhideImportedCategories(v);
                        
                        if (v.ViewType == ViewType.ThreeD)
                        {
                            OrientViewIf3D(v, this.GaldarixSettings.GaldaRix3DViewSettings);
                            LockViewIf3D(v);
                        }

                        // The first qualifying view is returned, and the remaining views are not
                        // touched.
                        return v;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns only views that carry the GaldaRix mark. Those are the views earlier runs created
        /// and Execute deletes.
        /// </summary>
        private IList<View> GetGaldaRixViews(Document targetFamilyDocument)
        {
            IList<View> existingViews = new FilteredElementCollector(targetFamilyDocument).OfCategory(BuiltInCategory.OST_Views).OfClass(typeof(View))
                .Cast<View>().ToList();


            IList<View> viewsToRemove = new List<View>();

            using (GaldaRix.Managers.GaldaRixStorage storage = new Managers.GaldaRixStorage())
            {
                foreach (View v in existingViews)
                {
                    if (v != null)
                    {
                        if (storage.GetGaldaRixView(v))
                           viewsToRemove.Add(v);

                    }
                }
            }

            return viewsToRemove;
        }

        /// <summary>
        /// Works before any transaction. It checks view names and moves the active view off a
        /// marked view, so Execute can delete the marked views. Returns the marked view that was
        /// active when a switch happened, otherwise null.
        /// </summary>
        private View ChangeActiveViewIfNecessary(Document targetFamilyDocument)
        {
            IList<View> existingViews = new FilteredElementCollector(targetFamilyDocument).OfCategory(BuiltInCategory.OST_Views).OfClass(typeof(View))
                .Cast<View>().ToList();


            IList<ElementId> viewIdsToRemove = new List<ElementId>();

            using (GaldaRix.Managers.GaldaRixStorage storage = new Managers.GaldaRixStorage())
            {
                foreach (View v in existingViews)
                {

                    // The mark is read once per view and used both for the name check and for the
                    // list of marked views.
                    bool isModeledGaldaRix = storage.GetGaldaRixView(v);

                    // A view that already has the custom preview name but carries no GaldaRix mark
                    // would clash with the name given to the new view. The run stops here, before
                    // any transaction is opened.
                    if (v.Name == GaldarixSettings.BIMetageneralSettings.CustomViewName 
                        && isModeledGaldaRix == false)
                        throw new Exception(string.Format(Resources.GaldaRixViewActiveError, v.Name));

                    if (v != null && isModeledGaldaRix)
                    {
                        viewIdsToRemove.Add(v.Id);
                    }
                }
            }

            // Nothing changes when no view is marked or no view is active.
            if (viewIdsToRemove.Count > 0 && targetFamilyDocument.ActiveView != null)
            {
                if (viewIdsToRemove.Contains(targetFamilyDocument.ActiveView.Id))
                {
                    // try to change the view
                    foreach (var idOfBlendedView in viewIdsToRemove)
                    {
                        if (idOfBlendedView == targetFamilyDocument.ActiveView.Id)
                        {
                            // The first view in collector order whose id differs from the active
                            // view's id becomes active.
                            foreach (var v in existingViews)
                            {
                                if (v.Id != targetFamilyDocument.ActiveView.Id)
                                {
                                    try
                                    {
                                        UIDocument uIDocument = new UIDocument(targetFamilyDocument);
                                        uIDocument.ActiveView = v;

                                        return targetFamilyDocument.GetElement(idOfBlendedView) as View;
                                        
                                    }
                                    catch (Exception)
                                    {

                                        // A failed switch stops the run, because the marked active
                                        // view could not be moved out of the way of the deletes in
                                        // Execute.
                                        throw new Exception(Resources.SwitchToNonGaldaRixView);
                                    }
                                }
                            }
                        }
                    }
                }

            }

            // Also reached when the document has no view other than the active one, so no switch
            // was possible.
            return null;
        }

        /// <summary>
        /// Temporarily hides each listed element that is not already hidden in the view, catching
        /// elements that a permanent or category hide left visible. A null or empty list does
        /// nothing.
        /// </summary>
        private void ForceHideWhenNotHidden(View targetView, ICollection<ElementId> ids)
        {
            // Force hide view specific elements (hidden by category override)

            if (ids != null && ids.Count > 0)
            {
                foreach (ElementId id in ids)
                {
                    // Do nothing for element if it's already hidden in view
                    if (targetView.Document.GetElement(id).IsHidden(targetView))
                    {
                        continue;
                    }
                    targetView.HideElementTemporary(id);
                }
            }

        }

        /// <summary>
        /// Copies the type catalog, a .txt file with the family's base name, next to the new family
        /// file and overwrites any existing one. Example: a source Door.rfa with Door.txt beside it
        /// and a destination in folder out gives out\Door.txt. Empty paths, or identical paths
        /// compared without case, skip the copy; file errors are swallowed.
        /// </summary>
        public void SaveCatalogTextFile(string sourceFamilyFileName, 
            string destinationFamilyFileName)
        {
            if (String.IsNullOrEmpty(sourceFamilyFileName) ||
                String.IsNullOrEmpty(destinationFamilyFileName) ||
                sourceFamilyFileName.Equals(destinationFamilyFileName, StringComparison.CurrentCultureIgnoreCase))
            {
                return;
            }

            try
            {
                string catalogFileExtension = ".txt";

                string sourceCatalogFileName = Path.Combine(Path.GetDirectoryName(sourceFamilyFileName),
                    Path.GetFileNameWithoutExtension(sourceFamilyFileName)) + catalogFileExtension;

                string destinationCatalogFileName = Path.Combine(Path.GetDirectoryName(destinationFamilyFileName),
                    Path.GetFileNameWithoutExtension(destinationFamilyFileName)) + catalogFileExtension;

                // Copy the type catalog next to the new family file:
                if (File.Exists(sourceCatalogFileName))
                {
                    File.Copy(sourceCatalogFileName, destinationCatalogFileName, true);
                }
            }
            catch{}
        }

        /// <summary>
        /// When ExportImages is on, exports the view as a PNG into the folder of newFamilyFile and
        /// renames it to the family name, replacing an older image of that name. Does nothing for a
        /// null view, and all errors are swallowed.
        /// </summary>
        public void SaveExternalImage(Document targetFamilyDocument, string newFamilyFile, View targetView)
        {
            if (targetView == null)
                return;

            try
            {
                if (GaldarixSettings.BIMetageneralSettings.ExportImages)
                {
                    // The folder comes from newFamilyFile while the base name comes from the
                    // document path; after a SaveAs, both carry the same file name.
                    string folderPath = Path.GetDirectoryName(newFamilyFile);

                    string familyName = Path.GetFileNameWithoutExtension(targetFamilyDocument.PathName);

                    // Predicts the name ExportImage gives the file: the family name, plus the
                    // suffix GetFileName returns for this view, plus .png. The rename below only
                    // happens when a file with this predicted name exists.
                    string imageToRemoveFileName = folderPath + "\\" + familyName +
                                                         ImageExportOptions.GetFileName(targetFamilyDocument,
                                                             targetView.Id) + ".png";

                    // ImageExportOptions is shared across calls on this instance, so FilePath and
                    // the view list are set anew on every call.
                    ImageExportOptions.FilePath = newFamilyFile;

                    ImageExportOptions.SetViewsAndSheets(new List<ElementId>() { targetView.Id });

                    targetFamilyDocument.ExportImage(ImageExportOptions);

                    if (File.Exists(imageToRemoveFileName))
                    {

                        string familyImageToKeepFileName = familyName + ".png";
                        string imageToKeepPath = folderPath + "\\" + familyImageToKeepFileName;

                        // The older image is deleted first, because RenameFile does not overwrite
                        // an existing file.
                        if (File.Exists(imageToKeepPath))
                        {
                            File.Delete(imageToKeepPath);
                        }

                        // Example: for family Door, the exported file named Door plus the suffix
                        // plus .png becomes Door.png in the same folder. RenameFile takes only the
                        // new file name, not a path.
                        FileSystem.RenameFile(imageToRemoveFileName, familyImageToKeepFileName);
                    }
                }
            }
            catch (Exception) //Image export option
            {

            }
        }

        /// <summary>
        /// Applies a three-colour gradient background built from the sky, horizon and ground
        /// colours. It runs only when Background3D equals 2 and the view is 3D or a section, and
        /// errors are swallowed.
        /// </summary>
        private void EnableGradientBackground(View targetView, GaldaRixViewSettings currentGaldarixViewSettings)
        {
            try
            {
                if (currentGaldarixViewSettings.Background3D == 2)
                if (targetView is View3D || targetView is ViewSection)
                {
                    Color newBackColor = ColorUtils.GetRevitColor(currentGaldarixViewSettings.SkyColorValue);
                    Color newMidColor = ColorUtils.GetRevitColor(currentGaldarixViewSettings.HorizonColorValue);
                    Color newEndColor = ColorUtils.GetRevitColor(currentGaldarixViewSettings.GroundColorValue);


                    ViewDisplayBackground backgroundSetting =
                        ViewDisplayBackground.CreateGradient(newBackColor, newMidColor, newEndColor);


                    targetView.SetBackground(backgroundSetting);
                }
                
            }
            catch // Gradient background option
            {

            }
        }

        private void TurnOnProjectVisibility(View targetView)
        {
            try
            {
                // This switches the family preview visibility on or off, but only when the mode and
                // state are available for this view. Other views are left as they are.
                if (GaldarixSettings.BIMetageneralSettings.ProjectVisibily)
                {
                    if (targetView.TemporaryViewModes.IsModeAvailable(TemporaryViewMode.PreviewFamilyVisibility) &&
                    targetView.TemporaryViewModes.IsValidState(PreviewFamilyVisibilityMode.On))
                    {
                        targetView.TemporaryViewModes.PreviewFamilyVisibility = PreviewFamilyVisibilityMode.On;
                    }
                }
                else
                {
                    if (targetView.TemporaryViewModes.IsModeAvailable(TemporaryViewMode.PreviewFamilyVisibility) &&
                    targetView.TemporaryViewModes.IsValidState(PreviewFamilyVisibilityMode.Off))
                    {
                        targetView.TemporaryViewModes.PreviewFamilyVisibility = PreviewFamilyVisibilityMode.Off;
                    }

                }
            }
            catch{}
        }

        /// <summary>
        /// Only edits the given display model. The caller must write it back with
        /// SetViewDisplayModel for the change to show.
        /// </summary>
        private void SmoothLines(ViewDisplayModel viewModel)
        {   
            //SmoothEdge resolutio option
             try
            {
                if (GaldarixSettings.BIMetageneralSettings.SmoothEdges)
                {
                    viewModel.SmoothEdges = true;
                }
                else
                {
                    viewModel.SmoothEdges = false;
                }
            }
            catch{}
        }

        /// <summary>
        /// Hides in the view every subcategory, of every document category, whose name contains any
        /// entry of the comma-separated SubCategoriesToHide, ignoring case and surrounding spaces.
        /// </summary>
        private void HideSubCategories(View targetView)
        {
            if (targetView == null)
                return;

            Categories categories = targetView.Document.Settings.Categories;

            // A null setting gives no entries, so nothing is hidden.
            var arrayOfSubCategories = GaldarixSettings.BIMetageneralSettings.SubCategoriesToHide?.Split(',');
            foreach (var item in arrayOfSubCategories ?? Array.Empty<string>())
            {

                // Example: the entry " Glass " becomes glass and matches subcategories such as
                // Glass Panel and Stained glass. Blank entries are skipped.
                string subName = item?.Trim().ToLower();
                if (!string.IsNullOrWhiteSpace(subName))
                {
                    foreach (Autodesk.Revit.DB.Category category in categories)
                    {
                        foreach (Autodesk.Revit.DB.Category subCategory in category.SubCategories)
                        {
                            if (subCategory != null && subCategory.Name.Trim().ToLower().Contains(subName)
                                && targetView.CanCategoryBeHidden(subCategory.Id))
                            {
                                targetView.SetCategoryHidden(subCategory.Id, true);
                            }
                        }
                    }
                }
               
            }


            


        }

        /// <summary>
        /// When HideTextNotes is on, hides all text note instances: temporarily in non-3D families,
        /// permanently in 3D ones, and then temporarily any that are still visible. Errors during
        /// hiding are swallowed.
        /// </summary>
        private void HideTextNotes(Document targetFamilyDocument, View targetView)
        {
            if (GaldarixSettings.BIMetageneralSettings.HideTextNotes)
            {
               ICollection<ElementId> ids = new FilteredElementCollector(targetFamilyDocument)
                        .OfCategory(BuiltInCategory.OST_TextNotes)
                        .WhereElementIsNotElementType()
                        .ToElementIds();

                try
                {
                    if (GaldaRixCategoryInfo.GetGaldaRixCategoryType(GetOwnerFamilyCategoryId(targetView.Document)) != GaldaRixCategoryType.ThreeD)
                    {
                        targetView.HideElementsTemporary(ids);
                    }
                    else
                    {
                        targetView.HideElements(ids);
                    }

                    ForceHideWhenNotHidden(targetView, ids);
                }
                catch
                {}

            }
        }

        private void HideInvisibleLines(View targetView)
        {
            try
            {
                if (GaldarixSettings.BIMetageneralSettings.HideInvisibleLines)
                {
                    // Collects model lines whose line style belongs to the invisible lines
                    // category.
                    var invisibleLineIds = new FilteredElementCollector(targetView.Document)
                        .OfCategory(BuiltInCategory.OST_Lines)
                        .OfClass(typeof(CurveElement))
                        .WhereElementIsNotElementType()
                        .ToElements()
                        .Cast<CurveElement>()
                        .Where(c => c.LineStyle is GraphicsStyle)
                        .Where(c => (c.LineStyle as GraphicsStyle).GraphicsStyleCategory.Id.IntegerValue == (int)BuiltInCategory.OST_InvisibleLines)
                        .Select(e => e.Id).ToList();                    

                    // Non-3D families get a temporary hide and 3D families a permanent one, as in
                    // HideTextNotes.
                    if (GaldaRixCategoryInfo.GetGaldaRixCategoryType(targetView.Document.OwnerFamily.FamilyCategory.Id.IntegerValue) != GaldaRixCategoryType.ThreeD)
                    {
                        targetView.HideElementsTemporary(invisibleLineIds);
                    }
                    else
                    {
                        targetView.HideElements(invisibleLineIds);
                    }

                    ForceHideWhenNotHidden(targetView, invisibleLineIds);
                }
            }
            catch
            { }
        }

        /// <summary>
        /// When HideFlipControls is on, hides all flip control elements, using the same temporary
        /// or permanent rule as HideTextNotes.
        /// </summary>
        private void HideFlipControls(View targetView)
        {
            try
            {
                if (GaldarixSettings.BIMetageneralSettings.HideFlipControls)
                {
                    ICollection<ElementId> ids = new FilteredElementCollector(targetView.Document)
                           .OfClass(typeof(Autodesk.Revit.DB.Control))
                           .WhereElementIsNotElementType()
                           .ToElementIds();

                    if (ids.Count > 0)
                    {
                        if (GaldaRixCategoryInfo.GetGaldaRixCategoryType(GetOwnerFamilyCategoryId(targetView.Document)) != GaldaRixCategoryType.ThreeD)
                        {
                            targetView.HideElementsTemporary(ids);
                        }
                        else
                        {
                            targetView.HideElements(ids);
                        }

                        ForceHideWhenNotHidden(targetView, ids);
                    }


                }
            }
            catch
            { }
        }

        /// <summary>
        /// When HideCalculationPoint is on, hides the calculation point elements, using the same
        /// temporary or permanent rule as HideTextNotes. A null view, or the setting switched off,
        /// returns early.
        /// </summary>
        private void HideCalculationPoint(View targetView)
        {
            if (targetView == null)
                return;

            if (!GaldarixSettings.BIMetageneralSettings.HideCalculationPoint)
            {
                return;
            }
            try
            {
                if (targetView != null)
                {
                    ICollection<ElementId> calcPointIds = new FilteredElementCollector(targetView.Document)
                        .OfCategory(CalculationPointCategory)
                        .WhereElementIsNotElementType()
                        .ToElementIds();

                    if (calcPointIds.Count > 0)
                    {
                        if (GaldarixSettings.BIMetageneralSettings.HideCalculationPoint)
                        {
                            if (GaldaRixCategoryInfo.GetGaldaRixCategoryType(GetOwnerFamilyCategoryId(targetView.Document)) != GaldaRixCategoryType.ThreeD)
                            {
                                targetView.HideElementsTemporary(calcPointIds);
                            }
                            else
                            {
                                targetView.HideElements(calcPointIds);
                            }

                            ForceHideWhenNotHidden(targetView, calcPointIds);
                        }
                        else
                        {
                            targetView.UnhideElements(calcPointIds);
                        }
                    }


                }
            }
            catch
            {

            }
        }


        /// <summary>
        /// When HideImportedElements is on and overrides are allowed, hides the import categories
        /// and every import object style element in the view, with a temporary hide for elements
        /// left visible. Errors are swallowed.
        /// </summary>
        private void HideOrUnhideImportedCategories(View targetView)
        {
            if (targetView == null)
                return;

            if (!GaldarixSettings.BIMetageneralSettings.HideImportedElements)

            {
                return;
            }
            

            try
            {
                if (targetView.AreGraphicsOverridesAllowed())
                {
                    IList<ElementId> importedIds = new FilteredElementCollector(targetView.Document)
                        .OfCategory(BuiltInCategory.OST_ImportObjectStyles)
                        .WhereElementIsNotElementType()
                        .ToElementIds().ToList();

                    if (GaldarixSettings.BIMetageneralSettings.HideImportedElements)
                    {
                        targetView.AreImportCategoriesHidden = true;
                        if (importedIds.Count > 0)
                        {
                            targetView.HideElements(importedIds);
                        }
                        ForceHideWhenNotHidden(targetView,importedIds);
                    }
                    else
                    {
                        targetView.AreImportCategoriesHidden = false;
                        if (importedIds.Count > 0)
                        {
                            targetView.UnhideElements(importedIds);
                        }

                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Hides or shows dimensions, reference planes, reference lines and reference points as the
        /// settings say, always hides levels, and applies the imported element rule. Returns the
        /// view used, which is the document's first view when none was passed.
        /// </summary>
        private View HideAnnotationCategories(Document targetFamilyDocument, View targetView)
        {
            try
            {
                if (targetView == null)
                {
                    var firstView = new FilteredElementCollector(targetFamilyDocument).OfClass(typeof(View)).FirstOrDefault();

                    if (firstView != null)
                    {
                        targetView = firstView as View;
                    }
                }

                if (targetView == null)
                {
                    return null;
                }

                IList<Autodesk.Revit.DB.Category> categoriesToHide = new List<Autodesk.Revit.DB.Category>();

                IList<Autodesk.Revit.DB.Category> categoriesToUnhide = new List<Autodesk.Revit.DB.Category>();


                // Each of these four flags puts its category into either the hide list or the
                // unhide list, never both.
                if (GaldarixSettings.BIMetageneralSettings.HideDimensions)
                    categoriesToHide.Add(Autodesk.Revit.DB.Category.GetCategory(targetFamilyDocument, new ElementId(BuiltInCategory.OST_Dimensions)));
                else
                    categoriesToUnhide.Add(Autodesk.Revit.DB.Category.GetCategory(targetFamilyDocument, new ElementId(BuiltInCategory.OST_Dimensions)));

                if (GaldarixSettings.BIMetageneralSettings.HideRefPlanes)
                    categoriesToHide.Add(Autodesk.Revit.DB.Category.GetCategory(targetFamilyDocument, new ElementId(BuiltInCategory.OST_CLines)));
                else
                    categoriesToUnhide.Add(Autodesk.Revit.DB.Category.GetCategory(targetFamilyDocument, new ElementId(BuiltInCategory.OST_CLines)));

                if (GaldarixSettings.BIMetageneralSettings.HideRefLines)
                    categoriesToHide.Add(Autodesk.Revit.DB.Category.GetCategory(targetFamilyDocument, new ElementId(BuiltInCategory.OST_ReferenceLines)));
                else
                    categoriesToUnhide.Add(Autodesk.Revit.DB.Category.GetCategory(targetFamilyDocument, new ElementId(BuiltInCategory.OST_ReferenceLines)));

                if (GaldarixSettings.BIMetageneralSettings.HideRefPoints)
                    categoriesToHide.Add(Autodesk.Revit.DB.Category.GetCategory(targetFamilyDocument, new ElementId(BuiltInCategory.OST_ReferencePoints)));
                else
                    categoriesToUnhide.Add(Autodesk.Revit.DB.Category.GetCategory(targetFamilyDocument, new ElementId(BuiltInCategory.OST_ReferencePoints)));


                // Always hide level:
                categoriesToHide.Add(Autodesk.Revit.DB.Category.GetCategory(targetFamilyDocument, new ElementId(BuiltInCategory.OST_Levels)));

                // SetupView also calls this on views where overrides are allowed, so it can run
                // twice on one view and repeat the same hide.
                HideOrUnhideImportedCategories(targetView);

                // Batch runs and 3D families get permanent category hiding and unhiding.
                // Otherwise, elements of the hidden categories are only hidden temporarily, and
                // the categories to show are left untouched.
                if (batchContext || categoryType == GaldaRixCategoryType.ThreeD)
                {
                    try
                    {
                        SetHiddenCategories(targetView, categoriesToHide, true);
                        SetHiddenCategories(targetView, categoriesToUnhide, false);
                    }
                    catch (Exception)
                    {
                       
                    }
                }
                else
                {
                    SetTempHiddenCategories(targetView, categoriesToHide);
                }


                // The crop box is switched off here too, because the 2D and annotation paths in
                // SetupView return before SetupView's own crop step.
                targetView.CropBoxVisible = false;
                targetView.CropBoxActive = false;
            }
            catch {

               
            }

            // A failure inside is swallowed, and the view is still returned with whatever steps
            // were applied.
            return targetView;
        }

        /// <summary>
        /// Sets each hideable category hidden or shown. A category that is still invisible in the
        /// view afterwards, such as one just hidden, is also hidden temporarily.
        /// </summary>
        private static void SetHiddenCategories(View targetView, IList<Autodesk.Revit.DB.Category> categories, bool hide)
        {
            foreach (Autodesk.Revit.DB.Category category in categories)
            {
                if (targetView.CanCategoryBeHidden(category.Id))
                {
                    targetView.SetCategoryHidden(category.Id, hide);

                    if (!category.get_Visible(targetView))
                        targetView.HideCategoryTemporary(category.Id);

                }
            }
        }

        /// <summary>
        /// Builds an OR filter over the categories and temporarily hides every non-type element
        /// that matches it. An empty category list does nothing.
        /// </summary>
        private static void SetTempHiddenCategories(View targetView, IList<Autodesk.Revit.DB.Category> categoriesToHide)
        {
            IList<ElementFilter> catfilter = new List<ElementFilter>();

            foreach (Autodesk.Revit.DB.Category category in categoriesToHide)
            {
                catfilter.Add(new ElementCategoryFilter(category.Id));
            }

            if (catfilter.Count > 0)
            {
                LogicalOrFilter highCatfilter = new LogicalOrFilter(catfilter);

                IList<ElementId> idsToHide = new FilteredElementCollector(targetView.Document)
                                            .WherePasses(highCatfilter)
                                            .WhereElementIsNotElementType().
                                            ToElementIds().ToList();


                if (idsToHide.Count > 0)
                {
                    targetView.HideElementsTemporary(idsToHide);
                }
            }
        }

        /// <summary>
        /// Disposes only the image export options; the settings object is left to its owner.
        /// </summary>
        public void Dispose()
        {
            ImageExportOptions.Dispose();
        }
    }
}
