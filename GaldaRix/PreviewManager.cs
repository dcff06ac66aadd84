/*
 * Builds a Revit family's preview image and view. The constructor loads settings from a local or
 * cloud XML source. Execute then chooses view settings for the family's category and removes views
 * that earlier runs marked. It creates or reuses a suitable view, hides helper elements and
 * categories in it, and registers it as the document preview. Last, it can save the family
 * elsewhere and export a PNG beside it. Almost every helper reads GaldarixSettings, and several
 * also read the categoryType and batchContext fields, which only Execute sets, so helpers behave
 * correctly only inside an Execute call. Dispose releases the shared ImageExportOptions.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using GaldaRix.Properties;

using Microsoft.VisualBasic.FileIO;

namespace GaldaRix
{
    /// <summary>
    /// IDisposable exists so the ImageExportOptions object created in SetDefaultOptions can be
    /// released. Create instances in a using block, and call Execute as many times as needed before
    /// disposal.
    /// </summary>
    internal class PreviewManager : IDisposable
    {
        /// <summary>
        /// Created once per instance and reused by every SaveExternalImage call, which overwrites
        /// FilePath and the exported view set each time. Values left from a previous call therefore
        /// carry into the next one.
        /// </summary>
        public ImageExportOptions ImageExportOptions { get; private set; }

        /// <summary>
        /// The shared settings that decide what is hidden, locked, smoothed and exported. Execute
        /// can replace this object with overrides stored in the family, and the replacement stays
        /// for later calls on the same instance. Several paths also mutate the view settings inside
        /// it, for example AvoidRealistic and the constructor that sets AutoSave.
        /// </summary>
        public GaldaRixSettings GaldarixSettings { get; set; }

        /// <summary>
        /// Holds the category classification computed in Execute for the current family.
        /// HideAnnotationCategories and ZoomView read it. Before the first Execute call it holds
        /// the enum's default value.
        /// </summary>
        private Controls.GaldaRixCategoryType categoryType;
        /// <summary>
        /// Copied from the Execute argument. When true, HideAnnotationCategories hides categories
        /// in the view itself instead of temporarily hiding their elements.
        /// </summary>
        private bool batchContext;

        /// <summary>
        /// Loads local settings when loadFromCloud is false and cloud settings when it is true. The
        /// constructor has no other side effects beyond building the export options.
        /// </summary>
        public PreviewManager(bool loadFromCloud)
        {
            SetDefaultOptions(loadFromCloud);
        }

        /// <summary>
        /// SetDefaultOptions(false) still reads the local settings first. The next line then
        /// replaces them with the supplied object.
        /// </summary>
        public PreviewManager(GaldaRixSettings settings)
        {
            SetDefaultOptions(false);
            GaldarixSettings = settings;
            // Writes into the supplied settings object itself, so AutoSave stays true on that
            // object after this constructor returns.
            GaldarixSettings.BIMetageneralSettings.AutoSave = true;
        }

        private void SetDefaultOptions(bool loadFromCloud)
        {
            // The export options fit the image to a 500 pixel width (FitDirection Horizontal) at
            // 150 DPI and produce PNG for both hidden-line/wireframe and shadowed views. With
            // ExportRange.SetOfViews, only views later passed through SetViewsAndSheets are
            // exported.
            ImageExportOptions = new ImageExportOptions();

            ImageExportOptions.ZoomType = ZoomFitType.FitToPage;
            ImageExportOptions.ExportRange = ExportRange.SetOfViews;
            ImageExportOptions.HLRandWFViewsFileType = ImageFileType.PNG;
            ImageExportOptions.ShadowViewsFileType = ImageFileType.PNG;
            ImageExportOptions.ImageResolution = ImageResolution.DPI_150;
            ImageExportOptions.PixelSize = 500;
            ImageExportOptions.FitDirection = FitDirectionType.Horizontal;
            // The flag picks the settings source only; the export options above are the same
            // either way.
            if (!loadFromCloud)
            {
                GaldarixSettings = Settings.XMLLoadManager.LoadLocalSettings();
            }
            else
            {
                GaldarixSettings = Settings.XMLLoadManager.LoadCloudSettings();
            }
        }

        /// <summary>
        /// This changes the family document: GaldaRix views are replaced, helper elements hidden and
        /// the preview view set. The method returns Failed only for non-family documents; other
        /// errors are thrown.
        /// </summary>
        public Result Execute(Document targetFamilyDocument, string savePath, bool batchContext, bool canUseInternalOverrideSettings = false, bool isDocumentOpen = false)
        {
            // Returns before any field changes or transactions, so the document and this instance
            // stay untouched.
            if (!targetFamilyDocument.IsFamilyDocument)
            {
                return Result.Failed;
            }

            // Stored in a field because HideAnnotationCategories, reached deep inside SetupView,
            // needs it and takes no such parameter.
            this.batchContext = batchContext;

            View previewView = null;
            // A category id that does not cast to a defined BuiltInCategory value throws here,
            // before any view is touched or deleted.
            long categoryId = GetOwnerFamilyCategoryId(targetFamilyDocument);
            if (!IsValidBuiltInCategory(categoryId))
            {
                throw new Exception(Resources.CategoryNotSupported);
            }

            //Getting Configurations

            GaldaRixViewSettings currentGaldarixViewSettings = null;

            // The category type decides both which settings block is used and, in SetupView, which
            // kind of view is built.
            categoryType = Controls.GaldaRixCategoryInfo.GetGaldaRixCategoryType(categoryId);
            // For 3D families the view settings come from the first source that yields one. That
            // is the settings stored in the family (if allowed), then the first override entry
            // that contains this category, then the global 3D settings.
            if (categoryType == Controls.GaldaRixCategoryType.ThreeD)
            {
                //Try to load internal overrides
                if (canUseInternalOverrideSettings)
                {
                    // Any failure while reading stored settings is swallowed, so a family with
                    // broken or missing storage falls through to the override list and the global
                    // settings.
                    try
                    {
                        using (FamilyStorage.GaldaRixFamilySettingsStorage bmStorage = new FamilyStorage.GaldaRixFamilySettingsStorage())
                        {
                            GaldaRixSettings internalSettings = bmStorage.TryLoadSettings(targetFamilyDocument);
                            // Only a stored set marked IsOverride replaces the instance-wide
                            // GaldarixSettings. Its 3D view settings are still taken on the next
                            // line even without that flag, and the override list is then skipped.
                            if (internalSettings != null && internalSettings.IsOverride)
                            {
                                GaldarixSettings = internalSettings;
                            }

                            currentGaldarixViewSettings = internalSettings?.GaldaRix3DViewSettings;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                //Try to load GaldaRix internal overrides settings

                if (currentGaldarixViewSettings == null)
                {
                    // Searches whichever settings object is current at this point, which may be
                    // the stored one. The first entry containing the category wins, so list order
                    // decides between overlapping entries. The index output is not used
                    // afterwards.
                    foreach (GaldaRixOverrideSettings overrideSetting in GaldarixSettings.GaldaRix3DoverrideSettingsList)
                    {
                        int index = -1;
                        if (overrideSetting.ContainsCategory(categoryId, out index))
                        {
                            currentGaldarixViewSettings = overrideSetting;
                            break;
                        }
                    }
                }

                // Reached when there is no stored view settings object and no list entry matches
                // this category id.
                if (currentGaldarixViewSettings == null)//Setting global settings
                {
                    currentGaldarixViewSettings = GaldarixSettings.GaldaRix3DViewSettings;
                }
            }
            else if (categoryType == Controls.GaldaRixCategoryType.TwoD || categoryType == Controls.GaldaRixCategoryType.Annotation || categoryType == Controls.GaldaRixCategoryType.Truss)
            {
                //Try to load internal overrides
                if (canUseInternalOverrideSettings)
                {
                    // Two-dimensional, annotation and truss families check only stored settings
                    // and then the global 2D settings. There is no per-category override list for
                    // them.
                    try
                    {
                        using (FamilyStorage.GaldaRixFamilySettingsStorage bmStorage = new FamilyStorage.GaldaRixFamilySettingsStorage())
                        {
                            GaldaRixSettings internalSettings = bmStorage.TryLoadSettings(targetFamilyDocument);
                            if (internalSettings != null && internalSettings.IsOverride)
                            {
                                GaldarixSettings = internalSettings;
                            }

                            // As in the 3D branch, the stored 2D view settings are used whenever
                            // present, even when IsOverride is false.
                            currentGaldarixViewSettings = internalSettings?.GaldaRix2DViewSettings;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                // The global 2D settings object is shared, so later in-place changes such as
                // AvoidRealistic persist in GaldarixSettings for this instance.
                if (currentGaldarixViewSettings == null)//Setting global settings
                {
                    currentGaldarixViewSettings = GaldarixSettings.GaldaRix2DViewSettings;
                }
            }
            else
            {
                // Any other category type gets default-constructed view settings. SetupView still
                // decides whether such a family is supported.
                currentGaldarixViewSettings = new GaldaRixViewSettings();
            }

            //Check Active View

            ChangeActiveViewIfNecessary(targetFamilyDocument);

            //Getting previously defined views

            IList<View> definedViews = GetGaldaRixViews(targetFamilyDocument);

            // The preview view id is added to these options inside the transaction.
            // OverwriteExistingFile lets a save into savePath replace a family file already there.
            // Before this point the active view has been moved off any marked view and the marked
            // views collected, since they are deleted next.
            SaveAsOptions options = new SaveAsOptions();
            options.OverwriteExistingFile = true;

            // The transaction holds the deletion of old marked views, the view setup, the hiding
            // and the marking. An exception before Commit leaves it uncommitted, and disposing a
            // started Revit transaction rolls all of this back.
            using (Transaction trans = new Transaction(targetFamilyDocument, Resources.TransactionDefault))
            {
                trans.Start();
                //Deleting previously defined views

                foreach (View definedView in definedViews)
                {
                    // A view that cannot be deleted is left in place and keeps its marker. A later
                    // DefinePlanView or Define3dView lookup by the custom name may then find and
                    // reuse it.
                    try
                    {
                        targetFamilyDocument.Delete(definedView.Id);
                    }
                    catch { }
                }

                // The snapshot is taken after the deletions and before SetupView, so it contains
                // exactly the views that existed beforehand. The marking step compares against it
                // to tell a newly created or duplicated view from a reused family view.
                ICollection<ElementId> familyViewIds = new FilteredElementCollector(targetFamilyDocument).OfClass(typeof(View)).ToElementIds();
                previewView = SetupView(targetFamilyDocument, categoryType, currentGaldarixViewSettings);

                // A null view (for example an unsupported view type or a family with no usable
                // view) aborts the run, and the transaction rolls back the deletions above.
                if (previewView == null)
                {
                    throw new Exception(Resources.ViewInvalidOrNull);
                }

                // These helpers run on every path, including the early returns of SetupView for
                // 2D, annotation and rebar families. Each one checks its own setting.
                HideCalculationPoint(previewView);
                HideInvisibleLines(previewView);
                HideTextNotes(targetFamilyDocument, previewView);
                HideSubCategories(previewView);
                DocumentPreviewSettings previewSettings = targetFamilyDocument.GetDocumentPreviewSettings();
                // If the view is not valid for preview, neither the document preview setting nor
                // the SaveAs option is changed, so the family keeps its former preview.
                if (previewSettings.IsViewIdValidForPreview(previewView.Id))
                {
                    previewSettings.PreviewViewId = previewView.Id;
                    options.PreviewViewId = previewView.Id;
                }

                // Forces the preview to regenerate from the chosen view rather than keeping a
                // cached thumbnail.
                previewSettings.ForceViewUpdate(true);

                using (Managers.GaldaRixStorage storageManager = new Managers.GaldaRixStorage())
                {
                    // The marker lets later runs find this view and delete it, so only a view
                    // made by this run gets it; a view of the family's own that was reused stays.
                    if (!familyViewIds.Contains(previewView.Id))
                        storageManager.SetGaldaRixView(previewView, true);
                }

                trans.Commit();
            }

            // With a target folder, the family is written there and the image and catalog file
            // follow it. For example savePath "out" and PathName ending "Chair.rfa" give
            // newFamilyFile "out\Chair.rfa".
            if (!string.IsNullOrWhiteSpace(savePath))
            {
                string newFamilyFile = savePath + "\\" + Path.GetFileName(targetFamilyDocument.PathName);

                // Captured before SaveAs, because after a SaveAs the document's PathName is the
                // new file. The catalog copy needs the original location.
                string oldPath = targetFamilyDocument.PathName;

                // An open document is saved in place, not into savePath. The image and the catalog
                // copy are still aimed at newFamilyFile in savePath.
                if (isDocumentOpen)
                {
                    targetFamilyDocument.Save();
                }
                else
                {
                    targetFamilyDocument.SaveAs(newFamilyFile, options);
                }
                // After SaveAs, PathName already names the new file, so the image name derived
                // from PathName inside SaveExternalImage matches newFamilyFile's name.
                SaveExternalImage(targetFamilyDocument, newFamilyFile, previewView);
                SaveCatalogTextFile(oldPath, newFamilyFile);
            }
            else
            {
                // Without a save path the document is not saved here. The image is written next to
                // the family's current file.
                SaveExternalImage(targetFamilyDocument, targetFamilyDocument.PathName, previewView);
            }

            return Result.Succeeded;
        }

        public static bool IsValidBuiltInCategory(long categoryId)
        {
            // Any long value casts to the enum without error, so IsDefined is what rejects ids
            // with no named BuiltInCategory member.
            return Enum.IsDefined(typeof(BuiltInCategory), (BuiltInCategory)categoryId);
        }

        private static long GetOwnerFamilyCategoryId(Document document)
        {
            // Reads the category of the family being edited. OwnerFamily exists only on family
            // documents, which Execute has already checked.
            return document.OwnerFamily.FamilyCategory.Id.IntegerValue;
        }

        /// <summary>
        /// Makes the view active in the UI and zooms it. 3D families get a plain zoom-to-fit. Other
        /// families get a zoom-to-fit followed by a rectangle enlarged by the ViewExpansion
        /// percentage. It relies on categoryType having been set by Execute.
        /// </summary>
        private void ZoomView(Document targetFamilyDocument, View targetView)
        {
            if (targetView == null)
            {
                return;
            }

            if (categoryType == Controls.GaldaRixCategoryType.ThreeD)
            {
                UIDocument uiDoc = new UIDocument(targetFamilyDocument);
                // Setting ActiveView switches the open window, and GetCorrespondingUIView only
                // finds a UIView for a view shown in a window. A null result means nothing is
                // zoomed.
                uiDoc.ActiveView = targetView;
                var uiView = targetView.GetCorrespondingUIView();
                if (uiView == null)
                {
                    return;
                }

                uiView.ZoomToFit();
            }
            else
            {
                UIDocument uiDoc = new UIDocument(targetFamilyDocument);
                uiDoc.ActiveView = targetView;

                var uiView = targetView.GetCorrespondingUIView();
                if (uiView != null)
                {
                    uiView.ZoomToFit();
                    uiView.GetZoomCorners();
                    var corners = uiView.GetZoomCorners();
                    XYZ p0 = corners[0];
                    XYZ p1 = corners[1];

                    // The expansion moves each corner outward along the diagonal by ViewExpansion
                    // percent of half the diagonal. For example corners (0,0,0) and (10,0,0) with
                    // ViewExpansion 20 give diag 1, so the new rectangle runs from (-1,0,0) to
                    // (11,0,0).
                    XYZ delta = p1.Subtract(p0);

                    double diag = delta.Multiply(0.5).GetLength() * (GaldarixSettings.BIMetageneralSettings.ViewExpansion / 100.0);
                    var expand = delta.Normalize();
                    XYZ newP0 = p1.Add(expand.Multiply(diag));
                    XYZ newP1 = p0.Subtract(expand.Multiply(diag));
                    uiView.ZoomAndCenterRectangle(newP1, newP0);
                }
            }
        }

        /// <summary>
        /// When Lock3dView is set, a 3D view that can be locked has its orientation saved and
        /// locked. Otherwise such a view is unlocked. Non-3D views and any exception are ignored.
        /// SetupView calls this after OrientViewIf3D, so the locked orientation is the new one.
        /// </summary>
        private void LockViewIf3D(View targetView)
        {
            try
            {
                if (GaldarixSettings.BIMetageneralSettings.Lock3dView)
                {
                    View3D view3D = targetView as View3D;
                    if (view3D != null)
                    {
                        if (view3D.CanBeLocked())
                        {
                            view3D.SaveOrientationAndLock();
                        }
                    }
                }
                else
                {
                    View3D view3D = targetView as View3D;
                    if (view3D != null && view3D.CanBeLocked())
                    {
                        view3D.Unlock();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Keeps the magnitudes of the current forward direction and only flips signs to put the
        /// camera in the requested octant. For example forward (0.577,-0.577,-0.577) with
        /// TopFrontRight becomes (-0.577,0.577,-0.577). Top types give a negative Z (looking down)
        /// and Bottom types a positive Z.
        /// </summary>
        private void OrientViewIf3D(View targetView, GaldaRixViewSettings currentViewSettings)
        {
            if (targetView is View3D)
            {
                View3D view3D = targetView as View3D;

                var forwardDirection = view3D.GetOrientation().ForwardDirection;

                double x = Math.Abs(forwardDirection.X);
                double y = Math.Abs(forwardDirection.Y);
                double z = Math.Abs(forwardDirection.Z);
                XYZ direction = null;
                switch (currentViewSettings.GaldarixViewType)
                {
                    case GaldaRixViewType.TopFrontRight:
                        direction = new XYZ(-x, y, -z);
                        break;
                    case GaldaRixViewType.TopRightBack:
                        direction = new XYZ(-x, -y, -z);
                        break;
                    case GaldaRixViewType.TopBackLeft:
                        direction = new XYZ(x, -y, -z);
                        break;
                    case GaldaRixViewType.TopLeftFront:
                        direction = new XYZ(x, y, -z);
                        break;
                    case GaldaRixViewType.BottomFrontRight:
                        direction = new XYZ(-x, y, z);
                        break;
                    case GaldaRixViewType.BottomRightBack:
                        direction = new XYZ(-x, -y, z);
                        break;
                    case GaldaRixViewType.BottomBackLeft:
                        direction = new XYZ(x, -y, z);
                        break;
                    case GaldaRixViewType.BottomLeftFront:
                        direction = new XYZ(x, y, z);
                        break;
                }

                // direction stays null for view types not listed above, such as FloorPlan or the
                // elevations. Those reach here only if the view is a View3D, which then keeps its
                // orientation.
                if (direction != null)
                    view3D.OrientTo(direction);

                // Saving the orientation can fail, for example on a locked view. The failure is
                // ignored and the view keeps whatever orientation it now has.
                try
                {
                    view3D.SaveOrientation();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Chooses and prepares the preview view from the family's Revit category type and the
        /// category type from Execute. Model and analytical families branch on rebar, truss, 2D or
        /// 3D. Annotation families use an existing view. Unknown types throw. The rebar, 2D and
        /// annotation paths return early and skip the common setup below, so that setup only
        /// reaches truss and 3D/elevation/plan views.
        /// </summary>
        private View SetupView(Document targetFamilyDocument, Controls.GaldaRixCategoryType galdarixCatType,
            GaldaRixViewSettings currentGaldarixViewSettings)
        {
            View previewView = null;
            CategoryType categoryType = targetFamilyDocument.OwnerFamily.FamilyCategory.CategoryType;

            if (categoryType == CategoryType.AnalyticalModel || categoryType == CategoryType.Model)
            {
                // Rebar families take an existing preview-capable view with their own limited
                // setup. Scale, detail level, display model and element hiding below are not
                // applied to it.
                if (galdarixCatType == Controls.GaldaRixCategoryType.Rebar)
                {
                    previewView = DefineRebar3DView(targetFamilyDocument);
                    return previewView;
                }
                if (galdarixCatType == Controls.GaldaRixCategoryType.Truss)
                {
                    // AvoidRealistic edits the view settings object in place, so the downgraded
                    // display style persists in the shared settings after this call.
                    AvoidRealistic(currentGaldarixViewSettings);
                    previewView = DefinePlanView(targetFamilyDocument);
                }
                else if (galdarixCatType == Controls.GaldaRixCategoryType.TwoD)
                {
                    // HideAnnotationCategories substitutes the first view in the document when
                    // DefinePlanView returns null. That is why its result, not previewView, is
                    // configured and returned.
                    previewView = DefinePlanView(targetFamilyDocument);
                    var view = HideAnnotationCategories(targetFamilyDocument, previewView);
                    if (view != null)
                    {
                        // Any failure while configuring the 2D view is swallowed, and the view is
                        // returned partly configured.
                        try
                        {
                            TurnOnProjectVisibility(view);
                            SetScale(view, currentGaldarixViewSettings);
                            HideFlipControls(view);

                            if (view.CanModifyDetailLevel())
                            {
                                view.DetailLevel = currentGaldarixViewSettings.DetailLevel;
                            }

                            if (view.CanModifyDisplayStyle())
                            {
                                AvoidRealistic(currentGaldarixViewSettings);
                                view.DisplayStyle = currentGaldarixViewSettings.DisplayStyle;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    return view;
                }
                else
                {
                    // All eight Top and Bottom types share one isometric view; OrientViewIf3D
                    // later turns it to the requested octant. Each elevation type is matched by
                    // its ViewDirection vector. A view type not listed leaves previewView null,
                    // and Execute then throws.
                    switch (currentGaldarixViewSettings.GaldarixViewType)
                    {
                        case GaldaRixViewType.TopFrontRight:
                            previewView = Define3dView(targetFamilyDocument);
                            break;
                        case GaldaRixViewType.TopRightBack:
                            previewView = Define3dView(targetFamilyDocument);
                            break;
                        case GaldaRixViewType.TopBackLeft:
                            previewView = Define3dView(targetFamilyDocument);
                            break;
                        case GaldaRixViewType.TopLeftFront:
                            previewView = Define3dView(targetFamilyDocument);
                            break;
                        case GaldaRixViewType.FloorPlan:
                            previewView = DefinePlanView(targetFamilyDocument);
                            break;
                        case GaldaRixViewType.FrontElevation:
                            previewView = DefineElevationView(targetFamilyDocument, new XYZ(0, -1, 0));
                            break;
                        case GaldaRixViewType.BackElevation:
                            previewView = DefineElevationView(targetFamilyDocument, new XYZ(0, 1, 0));
                            break;
                        case GaldaRixViewType.RightElevation:
                            previewView = DefineElevationView(targetFamilyDocument, new XYZ(1, 0, 0));
                            break;
                        case GaldaRixViewType.LeftElevation:
                            previewView = DefineElevationView(targetFamilyDocument, new XYZ(-1, 0, 0));
                            break;
                        case GaldaRixViewType.BottomFrontRight:
                            previewView = Define3dView(targetFamilyDocument);
                            break;
                        case GaldaRixViewType.BottomRightBack:
                            previewView = Define3dView(targetFamilyDocument);
                            break;
                        case GaldaRixViewType.BottomBackLeft:
                            previewView = Define3dView(targetFamilyDocument);
                            break;
                        case GaldaRixViewType.BottomLeftFront:
                            previewView = Define3dView(targetFamilyDocument);
                            break;
                    }
                }
            }
            else if (targetFamilyDocument.OwnerFamily.FamilyCategory.CategoryType == CategoryType.Annotation)//Annotation
            {
                // Annotation families reuse the active or first view rather than creating one.
                // HideAnnotationCategories and TurnOnProjectVisibility are applied inside
                // DefineSheetView and again here.
                previewView = DefineSheetView(targetFamilyDocument);
                TurnOnProjectVisibility(previewView);
                SetScale(previewView, currentGaldarixViewSettings);
                HideFlipControls(previewView);
                return previewView;
            }
            else if (galdarixCatType == Controls.GaldaRixCategoryType.Unknown)
            {
                // Reached only for Revit category types other than model, analytical model and
                // annotation whose GaldaRix type is Unknown. Other combinations fall through with
                // a null view.
                throw new Exception(Resources.CategoryNotSupported);
            }

            if (previewView == null)
            {
                return null;
            }

            SetScale(previewView, currentGaldarixViewSettings);
            // Turning the crop box off lets the view show the whole family instead of a cropped
            // region.
            previewView.CropBoxVisible = false;
            previewView.CropBoxActive = false;

            if (previewView.CanModifyDetailLevel())
            {
                previewView.DetailLevel = currentGaldarixViewSettings.DetailLevel;
            }

            if (previewView.CanModifyDisplayStyle())
            {
                previewView.DisplayStyle = currentGaldarixViewSettings.DisplayStyle;
                // Rendering is first assigned and then replaced, so this path never leaves a view
                // in Rendering style. Unlike AvoidRealistic, it does not change the stored
                // settings.
                if (currentGaldarixViewSettings.DisplayStyle == DisplayStyle.Rendering)
                {
                    previewView.DisplayStyle = DisplayStyle.FlatColors;
                }
            }

            TurnOnProjectVisibility(previewView);

            // The first GraphicsStyle in the document is used only to give the display model a
            // valid silhouette style id while silhouettes are disabled. If the document has none,
            // the display model, including edge smoothing, is left unchanged.
            var gstyle = new FilteredElementCollector(targetFamilyDocument).OfClass(typeof(GraphicsStyle)).FirstOrDefault();
            if (gstyle != null)
            {
                ViewDisplayModel viewModel = previewView.GetViewDisplayModel();
                // SmoothLines only edits the local ViewDisplayModel. The change takes effect
                // through SetViewDisplayModel two lines later.
                SmoothLines(viewModel);
                viewModel.EnableSilhouettes = false;
                viewModel.SilhouetteEdgesGStyleId = gstyle.Id;
                previewView.SetViewDisplayModel(viewModel);
            }

            // Everything in this block needs graphics overrides on the view. Category switches are
            // collected in hiddenCtgs and showCtgs and applied together at the end. Element-level
            // hiding is done immediately, with ForceHideWhenNotHidden as a temporary fallback.
            if (previewView.AreGraphicsOverridesAllowed())
            {
                EnableGradientBackground(previewView, currentGaldarixViewSettings);
                HideFlipControls(previewView);
                HideOrUnhideImportedCategories(previewView);
                HideAnnotationCategories(targetFamilyDocument, previewView);

                IList<ElementId> hiddenCtgs = new List<ElementId>();
                IList<ElementId> showCtgs = new List<ElementId>();

                // The connector ids are collected before the setting is checked because both
                // branches use them: one hides them, the other unhides them.
                IList<ElementId> hiddenElements = new FilteredElementCollector(targetFamilyDocument)
                                                .OfCategory(BuiltInCategory.OST_ConnectorElem)
                                                .WhereElementIsNotElementType()
                                                .ToElementIds().ToList();

                if (GaldarixSettings.BIMetageneralSettings.HideConnectors)
                {
                    hiddenCtgs.Add(new ElementId(BuiltInCategory.OST_ConnectorElem));
                    if (hiddenElements.Count > 0)
                    {
                        previewView.HideElements(hiddenElements);
                        ForceHideWhenNotHidden(previewView, hiddenElements);
                    }
                }
                else
                {
                    showCtgs.Add(new ElementId(BuiltInCategory.OST_ConnectorElem));
                    if (hiddenElements.Count > 0)
                    {
                        previewView.UnhideElements(hiddenElements);
                    }
                }
                // When host elements are hidden, analytical nodes join walls, floors, roofs and
                // ceilings as both categories and elements. In the else branch the four host
                // categories are shown but analytical nodes are still hidden.
                if (GaldarixSettings.BIMetageneralSettings.HideHostElements)
                {
                    hiddenCtgs.Add(new ElementId(BuiltInCategory.OST_Walls));
                    hiddenCtgs.Add(new ElementId(BuiltInCategory.OST_Floors));
                    hiddenCtgs.Add(new ElementId(BuiltInCategory.OST_Roofs));
                    hiddenCtgs.Add(new ElementId(BuiltInCategory.OST_Ceilings));
                    hiddenCtgs.Add(new ElementId(BuiltInCategory.OST_AnalyticalNodes));

                    ElementFilter filter = new LogicalOrFilter(new List<ElementFilter>()
                    {
                        new ElementCategoryFilter(BuiltInCategory.OST_Walls),
                        new ElementCategoryFilter(BuiltInCategory.OST_Floors),
                        new ElementCategoryFilter(BuiltInCategory.OST_Roofs),
                        new ElementCategoryFilter(BuiltInCategory.OST_Ceilings),
                        new ElementCategoryFilter(BuiltInCategory.OST_AnalyticalNodes)
                    });

                    IList<ElementId> genericElementsToHide = new FilteredElementCollector(targetFamilyDocument)
                        .WherePasses(filter)
                        .ToElementIds().ToList();

                    if (genericElementsToHide.Count > 0)
                    {
                        previewView.HideElements(genericElementsToHide);
                        ForceHideWhenNotHidden(previewView, genericElementsToHide);
                    }

                    // AsInteger is called before the StorageType check. Only the first GenericForm
                    // returned by the collector is hidden, not every form.
                    Parameter catTypeParameter = targetFamilyDocument.OwnerFamily.get_Parameter(BuiltInParameter.FAMILY_ALWAYS_VERTICAL);
                    if (catTypeParameter != null)
                    {
                        int value = catTypeParameter.AsInteger();

                        if (catTypeParameter.StorageType == StorageType.Integer && value == 5)//LineBased
                        {
                            ElementId genericFormId = new FilteredElementCollector(targetFamilyDocument).OfClass(typeof(GenericForm)).ToElementIds().ToList().FirstOrDefault();
                            if (genericFormId != null)
                            {
                                previewView.HideElements(new List<ElementId>() { genericFormId });
                                ForceHideWhenNotHidden(previewView, new List<ElementId>() { genericFormId });
                            }
                        }
                    }
                }
                else
                {
                    showCtgs.Add(new ElementId(BuiltInCategory.OST_Walls));
                    showCtgs.Add(new ElementId(BuiltInCategory.OST_Floors));
                    showCtgs.Add(new ElementId(BuiltInCategory.OST_Roofs));
                    showCtgs.Add(new ElementId(BuiltInCategory.OST_Ceilings));
                    hiddenCtgs.Add(new ElementId(BuiltInCategory.OST_AnalyticalNodes));

                    ElementFilter filter = new LogicalOrFilter(new List<ElementFilter>()
                    {
                        new ElementCategoryFilter(BuiltInCategory.OST_Walls),
                        new ElementCategoryFilter(BuiltInCategory.OST_Floors),
                        new ElementCategoryFilter(BuiltInCategory.OST_Roofs),
                        new ElementCategoryFilter(BuiltInCategory.OST_Ceilings)
                    });

                    IList<ElementId> genericElementsToShow = new FilteredElementCollector(targetFamilyDocument)
                        .WherePasses(filter)
                        .ToElementIds().ToList();

                    if (genericElementsToShow.Count > 0)
                    {
                        previewView.UnhideElements(genericElementsToShow);
                    }

                    // Mirrors the hide branch: the same parameter test selects the first
                    // GenericForm, which is unhidden here.
                    Parameter catTypeParameter = targetFamilyDocument.OwnerFamily.get_Parameter(BuiltInParameter.FAMILY_ALWAYS_VERTICAL);
                    if (catTypeParameter != null)
                    {
                        int value = catTypeParameter.AsInteger();

                        if (catTypeParameter.StorageType == StorageType.Integer && value == 5)//LineBased
                        {
                            ElementId genericFormId = new FilteredElementCollector(targetFamilyDocument).OfClass(typeof(GenericForm)).ToElementIds().ToList().FirstOrDefault();
                            if (genericFormId != null)
                            {
                                previewView.UnhideElements(new List<ElementId>() { genericFormId });
                            }
                        }
                    }
                }

                // Forms whose IsSolid is false are the void forms. Both branches collect the same
                // set and either hide or unhide it.
                if (GaldarixSettings.BIMetageneralSettings.HideVoidElemens)
                {
                    ElementClassFilter classFilter = new ElementClassFilter(typeof(GenericForm));
                    IList<GenericForm> forms = new FilteredElementCollector(targetFamilyDocument).WherePasses(classFilter).Cast<GenericForm>().Where(e => !e.IsSolid).ToList();
                    if (forms.Count > 0)
                    {
                        IList<ElementId> toHide = new List<ElementId>();
                        foreach (GenericForm form in forms)
                        {
                            toHide.Add(form.Id);
                        }

                        previewView.HideElements(toHide);
                        ForceHideWhenNotHidden(previewView, toHide);
                    }
                }
                else
                {
                    ElementClassFilter classFilter = new ElementClassFilter(typeof(GenericForm));
                    IList<GenericForm> forms = new FilteredElementCollector(targetFamilyDocument).WherePasses(classFilter).Cast<GenericForm>().Where(e => !e.IsSolid).ToList();
                    if (forms.Count > 0)
                    {
                        IList<ElementId> toHide = new List<ElementId>();
                        foreach (GenericForm form in forms)
                        {
                            toHide.Add(form.Id);
                        }

                        previewView.UnhideElements(toHide);
                    }
                }

                // Light source elements are hidden or unhidden together with their category,
                // following the same pattern as connectors.
                if (GaldarixSettings.BIMetageneralSettings.HideLightSources)
                {
                    hiddenCtgs.Add(new ElementId(BuiltInCategory.OST_LightingFixtureSource));

                    IList<ElementId> lightingFixturesId = new FilteredElementCollector(targetFamilyDocument)
                                                    .OfCategory(BuiltInCategory.OST_LightingFixtureSource)
                                                    .WhereElementIsNotElementType()
                                                    .ToElementIds().ToList();

                    if (lightingFixturesId.Count > 0)
                    {
                        previewView.HideElements(lightingFixturesId);
                        ForceHideWhenNotHidden(previewView, lightingFixturesId);
                    }
                }
                else
                {
                    showCtgs.Add(new ElementId(BuiltInCategory.OST_LightingFixtureSource));

                    IList<ElementId> lightingFixturesId = new FilteredElementCollector(targetFamilyDocument)
                                                    .OfCategory(BuiltInCategory.OST_LightingFixtureSource)
                                                    .WhereElementIsNotElementType()
                                                    .ToElementIds().ToList();

                    if (lightingFixturesId.Count > 0)
                    {
                        previewView.UnhideElements(lightingFixturesId);
                    }
                }

                // Each id passes CanCategoryBeHidden first, because SetCategoryHidden throws for
                // categories the view cannot hide.
                foreach (ElementId id in hiddenCtgs)
                {
                    if (previewView.CanCategoryBeHidden(id))
                    {
                        previewView.SetCategoryHidden(id, true);
                    }
                }

                foreach (ElementId id in showCtgs)
                {
                    if (previewView.CanCategoryBeHidden(id))
                    {
                        previewView.SetCategoryHidden(id, false);
                    }
                }
            }

            // Orientation is applied before locking so that LockViewIf3D saves and locks the new
            // direction. For non-3D views both calls do nothing.
            OrientViewIf3D(previewView, currentGaldarixViewSettings);
            LockViewIf3D(previewView);

            return previewView;
        }

        /// <summary>
        /// Replaces Rendering or FlatColors with ShadingWithEdges in the settings object itself.
        /// Other styles pass through unchanged.
        /// </summary>
        private static void AvoidRealistic(GaldaRixViewSettings currentGaldarixViewSettings)
        {
            if (currentGaldarixViewSettings.DisplayStyle == DisplayStyle.Rendering || currentGaldarixViewSettings.DisplayStyle == DisplayStyle.FlatColors)
            {
                currentGaldarixViewSettings.DisplayStyle = DisplayStyle.ShadingWithEdges;
            }
        }

        /// <summary>
        /// Maps the scale enum to the view's scale denominator, so MetricFifty sets 50 (1:50). An
        /// enum value with no case leaves the scale unchanged. An exception, for example from a
        /// view whose scale cannot be set, is swallowed.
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
        /// Creates nothing: it returns the active view, or else the first View element in the
        /// document, after hiding annotation categories in it. A family with no views returns null.
        /// </summary>
        private View DefineSheetView(Document targetFamilyDocument)
        {
            //Getting predefined view 
            View view = targetFamilyDocument.ActiveView;
            if (view == null)
            {
                Element v = new FilteredElementCollector(targetFamilyDocument).OfClass(typeof(View)).FirstOrDefault();
                if (v != null)
                {
                    view = v as View;
                }
            }
            if (view == null) { return null; }

            HideAnnotationCategories(targetFamilyDocument, view);
            TurnOnProjectVisibility(view);

            return view;
        }

        /// <summary>
        /// Three steps in order: an existing view named CustomViewName of any view type; then a
        /// duplicate of the first plan view, renamed to that name; then the first view of any kind.
        /// When called from Execute, an unmarked view with the custom name would already have
        /// stopped the run, so a match in step one is a marked view whose deletion failed.
        /// </summary>
        private View DefinePlanView(Document targetFamilyDocument)
        {
            //Getting predefined view 
            var element = new FilteredElementCollector(targetFamilyDocument)
                .OfCategory(BuiltInCategory.OST_Views)
                .OfClass(typeof(View))
                .Where(v => v.Name == GaldarixSettings.BIMetageneralSettings.CustomViewName).FirstOrDefault();

            if (element != null)
            {
                return element as View;
            }

            View viewPlan = new FilteredElementCollector(targetFamilyDocument)
                .OfClass(typeof(ViewPlan)).Cast<View>().FirstOrDefault();

            View result = null;

            if (viewPlan != null)
            {
                try
                {
                    ElementId id = viewPlan.Duplicate(ViewDuplicateOption.Duplicate);

                    // result is assigned before the rename, so if renaming throws, for example on
                    // a duplicate name, the unnamed duplicate is still returned. Execute then
                    // marks it as new.
                    result = targetFamilyDocument.GetElement(id) as View;
                    result.Name = GaldarixSettings.BIMetageneralSettings.CustomViewName;
                }
                catch (Exception)
                {
                }
            }

            if (result == null)
            {
                // As a last resort any view is returned without renaming.
                result =
                        new FilteredElementCollector(targetFamilyDocument)
                            .OfCategory(BuiltInCategory.OST_Views)
                            .OfClass(typeof(View))
                            .ToList().FirstOrDefault() as View;
            }

            return result;
        }

        /// <summary>
        /// Finds the first elevation whose ViewDirection matches the given vector and duplicates it
        /// under the custom name. No matching elevation throws ElevationInvalid.
        /// </summary>
        private View DefineElevationView(Document targetFamilyDocument, XYZ viewDirection)
        {
            View result = null;

            View element = new FilteredElementCollector(targetFamilyDocument)
                .OfCategory(BuiltInCategory.OST_Views)
                .OfClass(typeof(View))
                .Cast<View>()
                .Where(v => v.ViewType == ViewType.Elevation && v.ViewDirection.IsAlmostEqualTo(viewDirection)).ToList().FirstOrDefault();

            if (element == null)
            {
                throw new Exception(Resources.ElevationInvalid);
            }

            try
            {
                ElementId id = element.Duplicate(ViewDuplicateOption.Duplicate);

                result = targetFamilyDocument.GetElement(id) as View;
                result.Name = GaldarixSettings.BIMetageneralSettings.CustomViewName;
            }
            catch (Exception)
            {
            }

            // If duplication failed, the family's own elevation is returned. It appears in
            // Execute's pre-setup snapshot, so it is not marked and later runs will not delete it.
            if (result == null)
            {
                result = element;
            }
            return result;
        }

        /// <summary>
        /// Reuses a View3D already named CustomViewName. Otherwise it creates an isometric view
        /// from the first three-dimensional view family type and gives it that name, which Execute
        /// then marks as new.
        /// </summary>
        private View Define3dView(Document targetFamilyDocument)
        {
            ViewFamilyType viewFamilyType =
                    new FilteredElementCollector(targetFamilyDocument)
                    .OfClass(typeof(ViewFamilyType))
                    .Where(e => e is ViewFamilyType)
                    .Cast<ViewFamilyType>()
                    .Where(vf => vf.ViewFamily == ViewFamily.ThreeDimensional)
                    .ToList()
                    .FirstOrDefault();

            var element =
                new FilteredElementCollector(targetFamilyDocument)
                .OfCategory(BuiltInCategory.OST_Views)
                .OfClass(typeof(View3D))
                .Where(v => v.Name == GaldarixSettings.BIMetageneralSettings.CustomViewName)
            .ToList().FirstOrDefault();

            View3D viewIsometric;

            if (element == null)
            {
                viewIsometric = View3D.CreateIsometric(targetFamilyDocument, viewFamilyType.Id);
                viewIsometric.Name = GaldarixSettings.BIMetageneralSettings.CustomViewName;
            }
            else
            {
                viewIsometric = element as View3D;
            }

            return viewIsometric;
        }

        /// <summary>
        /// Returns the first non-template view that the document accepts as a preview view, after
        /// hiding annotation and imported categories in it. A 3D view is oriented with the global
        /// 3D settings, not the view settings chosen in Execute. The view is an existing one, so it
        /// is never marked or deleted by later runs.
        /// </summary>
        private View DefineRebar3DView(Document targetFamilyDocument)
        {
            IList<View> views = new FilteredElementCollector(targetFamilyDocument)
                .OfClass(typeof(View))
                .Cast<View>()
                .Where(v => !v.IsTemplate).ToList();

            if (views.Count > 0)
            {
                foreach (View viewSearch in views)
                {
                    if (viewSearch != null && targetFamilyDocument.GetDocumentPreviewSettings().IsViewIdValidForPreview(viewSearch.Id))
                    {
                        viewSearch.AreAnnotationCategoriesHidden = true;
                        HideOrUnhideImportedCategories(viewSearch);
                        if (viewSearch.ViewType == ViewType.ThreeD)
                        {
                            OrientViewIf3D(viewSearch, GaldarixSettings.GaldaRix3DViewSettings);
                            LockViewIf3D(viewSearch);
                        }
                        return viewSearch;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Collects every view carrying the GaldaRix marker through the storage manager. Execute
        /// deletes all of them before building a new preview view.
        /// </summary>
        private IList<View> GetGaldaRixViews(Document targetFamilyDocument)
        {
            IList<View> galdarixViews = new List<View>();

            IList<View> views = new FilteredElementCollector(targetFamilyDocument)
                                                            .OfCategory(BuiltInCategory.OST_Views)
                                                            .OfClass(typeof(View))
                                                            .Cast<View>()
                                                            .ToList();

            using (Managers.GaldaRixStorage storageManager = new Managers.GaldaRixStorage())
            {
                foreach (View v in views)
                {
                    if (v != null)
                    {
                        // Only views carrying the GaldaRix marker count; all of them are deleted on
                        // each run.
                        if (storageManager.GetGaldaRixView(v))
                        {
                            galdarixViews.Add(v);
                        }
                    }
                }
            }

            return galdarixViews;
        }

        /// <summary>
        /// Runs before the transaction. It first throws if an unmarked view uses the custom name.
        /// Then, if the active view is a marked one, it activates the first other view in the list,
        /// because the marked views are about to be deleted. It returns the view that was active,
        /// or null when no switch was needed.
        /// </summary>
        private View ChangeActiveViewIfNecessary(Document targetFamilyDocument)
        {
            //Getting previously defined views

            IList<View> existingViews = new FilteredElementCollector(targetFamilyDocument)
                                                            .OfCategory(BuiltInCategory.OST_Views)
                                                            .OfClass(typeof(View))
                                                            .Cast<View>()
                                                            .ToList();

            IList<ElementId> viewIdsToDelete = new List<ElementId>();

            using (Managers.GaldaRixStorage storageManager = new Managers.GaldaRixStorage())
            {
                foreach (View v in existingViews)
                {
                    // A view that carries the custom name but no GaldaRix marker would clash with
                    // the view about to be created or duplicated under that name, so the run is
                    // refused rather than renaming or deleting a view the user made.
                    if (v.Name == GaldarixSettings.BIMetageneralSettings.CustomViewName && !storageManager.GetGaldaRixView(v))
                    {
                        throw new Exception(string.Format(Resources.GaldaRixViewActiveError, v.Name));
                    }
                    else if (v != null)
                    {
                        if (storageManager.GetGaldaRixView(v))
                        {
                            viewIdsToDelete.Add(v.Id);
                        }
                    }
                }
            }

            // The switch happens only when the active view is among the marked views; otherwise
            // the active view is left as it is.
            if (viewIdsToDelete.Count > 0 && targetFamilyDocument.ActiveView != null && viewIdsToDelete.Contains(targetFamilyDocument.ActiveView.Id))
            {
                foreach (ElementId idToDelete in viewIdsToDelete)
                {
                    if (idToDelete == targetFamilyDocument.ActiveView.Id)
                    {
                        foreach (View composingView in existingViews)
                        {
                            if (composingView.Id != targetFamilyDocument.ActiveView.Id)
                            {
                                try
                                {
                                    UIDocument uIDocument = new UIDocument(targetFamilyDocument);
                                    uIDocument.ActiveView = composingView;
                                    return targetFamilyDocument.GetElement(idToDelete) as View;
                                }
                                catch (Exception)
                                {
                                    // A failed switch becomes a SwitchToNonGaldaRixView error.
                                    // Since no transaction has started yet, the document is left
                                    // unchanged.
                                    throw new Exception(Resources.SwitchToNonGaldaRixView);
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// After a permanent hide, any listed element that still reports visible in the view is
        /// hidden temporarily instead. A null or empty collection does nothing.
        /// </summary>
        private void ForceHideWhenNotHidden(View targetView, ICollection<ElementId> ids)
        {
            if (ids != null && ids.Count() > 0)
            {
                foreach (ElementId id in ids)
                {
                    if (!targetView.Document.GetElement(id).IsHidden(targetView))
                    {
                        targetView.HideElementTemporary(id);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the family's companion .txt catalog next to the destination family, overwriting
        /// any existing one. For example source "lib\Door.rfa" and destination "out\Door.rfa" copy
        /// "lib\Door.txt" to "out\Door.txt". Empty arguments, identical paths (case-insensitive)
        /// and a missing source file do nothing. Errors are swallowed.
        /// </summary>
        public void SaveCatalogTextFile(string sourceFamilyFileName, string destinationFamilyFileName)
        {
            if (string.IsNullOrEmpty(sourceFamilyFileName) || string.IsNullOrEmpty(destinationFamilyFileName) ||
                sourceFamilyFileName.Equals(destinationFamilyFileName, StringComparison.CurrentCultureIgnoreCase))
            {
                return;
            }

            try
            {
                const string FamilyCatalogExtension = ".txt";

                string sourceCatalogFile = Path.Combine(Path.GetDirectoryName(sourceFamilyFileName),
                    Path.GetFileNameWithoutExtension(sourceFamilyFileName)) + FamilyCatalogExtension;

                string destinationCatalogFile = Path.Combine(Path.GetDirectoryName(destinationFamilyFileName),
                    Path.GetFileNameWithoutExtension(destinationFamilyFileName)) + FamilyCatalogExtension;

                if (File.Exists(sourceCatalogFile))
                {
                    File.Copy(sourceCatalogFile, destinationCatalogFile, true);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Exports the view as PNG into the folder of newFamilyFile, then renames the export to the
        /// family name with a .png extension. For example family "Chair" becomes "Chair.png".
        /// Nothing happens for a null view or when ExportImages is off. All errors are swallowed.
        /// </summary>
        public void SaveExternalImage(Document targetFamilyDocument, string newFamilyFile, View targetView)
        {
            if (targetView == null)
            {
                return;
            }

            try
            {
                if (GaldarixSettings.BIMetageneralSettings.ExportImages)
                {
                    //ImageExtracting
                    string newFamilyFolder = Path.GetDirectoryName(newFamilyFile);
                    // The expected export name is the family name plus the suffix
                    // ImageExportOptions.GetFileName yields for this view, with ".png" added. The
                    // rename below only happens if a file exists at exactly this path.
                    string imagePath = newFamilyFolder + @"\" + Path.GetFileNameWithoutExtension(targetFamilyDocument.PathName) + ImageExportOptions.GetFileName(targetFamilyDocument, targetView.Id) + ".png";
                    ImageExportOptions.FilePath = newFamilyFile;
                    ImageExportOptions.SetViewsAndSheets(new List<ElementId>() { targetView.Id });
                    // The export writes into newFamilyFile's folder because FilePath points there.
                    // The view set is replaced on each call, so only this view is exported.
                    targetFamilyDocument.ExportImage(ImageExportOptions);

                    if (File.Exists(imagePath))
                    {
                        string safeName = Path.GetFileNameWithoutExtension(targetFamilyDocument.PathName) + ".png";
                        string safePath = newFamilyFolder + @"\" + safeName;
                        if (File.Exists(safePath))
                        {
                            // Removing an existing image of the same name first lets the rename
                            // succeed, since RenameFile does not overwrite.
                            File.Delete(safePath);
                        }

                        // RenameFile takes only the new file name and keeps the file in the same
                        // folder.
                        FileSystem.RenameFile(imagePath, safeName);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void EnableGradientBackground(View targetView, GaldaRixViewSettings currentGaldarixViewSettings)
        {
            try
            {
                // Applies the gradient only when Background3D equals 2 and the view is 3D or a
                // section. Sky, horizon and ground colours are converted from the stored values by
                // ColorUtils. Any failure leaves the background unchanged.
                if (currentGaldarixViewSettings.Background3D == 2 && (targetView is View3D || targetView is ViewSection))
                {
                    Autodesk.Revit.DB.Color skyColor = ColorUtils.GetRevitColor(currentGaldarixViewSettings.SkyColorValue);
                    Autodesk.Revit.DB.Color horizonColor = ColorUtils.GetRevitColor(currentGaldarixViewSettings.HorizonColorValue);
                    Autodesk.Revit.DB.Color groundColor = ColorUtils.GetRevitColor(currentGaldarixViewSettings.GroundColorValue);
                    var gradient = Autodesk.Revit.DB.ViewDisplayBackground.CreateGradient(skyColor, horizonColor, groundColor);
                    targetView.SetBackground(gradient);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sets the view's temporary preview-family-visibility mode On or Off to match
        /// ProjectVisibily. It does so only when the mode is available and the state is valid for
        /// that view. Failures are ignored.
        /// </summary>
        private void TurnOnProjectVisibility(View targetView)
        {
            try
            {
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
            catch
            {
            }
        }

        /// <summary>
        /// Copies the SmoothEdges setting into the given display model. The caller must apply the
        /// model to a view for it to have any effect.
        /// </summary>
        private void SmoothLines(ViewDisplayModel viewModel)
        {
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
            catch
            {
            }
        }

        private void HideSubCategories(View targetView)
        {
            if (targetView == null)
            {
                return;
            }

            var categories = targetView.Document.Settings.Categories;
            // The setting is a comma-separated list. Each entry is trimmed and lower-cased, then
            // matched as a substring against every subcategory name. For example "hidden, center"
            // hides any subcategory whose name contains "hidden" or "center". A null setting
            // yields no entries.
            string[] subCategories = GaldarixSettings.BIMetageneralSettings.SubCategoriesToHide?.Split(new char[] { ',' }) ?? new string[0];

            foreach (string subC in subCategories)
            {
                string subName = subC?.Trim().ToLower();

                if (string.IsNullOrWhiteSpace(subName))
                {
                    continue;
                }

                foreach (Category category in categories)
                {
                    foreach (Category subCategory in category.SubCategories)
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

        /// <summary>
        /// Text notes are hidden temporarily for non-2D families and permanently for 2D families.
        /// ForceHideWhenNotHidden then temporarily hides any note still visible. Errors are
        /// swallowed.
        /// </summary>
        private void HideTextNotes(Document targetFamilyDocument, View targetView)
        {
            if (GaldarixSettings.BIMetageneralSettings.HideTextNotes)
            {
                ICollection<ElementId> hiddenElements = new FilteredElementCollector(targetFamilyDocument)
                .OfCategory(BuiltInCategory.OST_TextNotes)
                .WhereElementIsNotElementType()
                .ToElementIds();

                try
                {
                    if (Controls.GaldaRixCategoryInfo.GetGaldaRixCategoryType(GetOwnerFamilyCategoryId(targetView.Document)) != Controls.GaldaRixCategoryType.TwoD)
                    {
                        targetView.HideElementsTemporary(hiddenElements);
                    }
                    else
                    {
                        targetView.HideElements(hiddenElements);
                    }
                    ForceHideWhenNotHidden(targetView, hiddenElements);
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Selects only line elements whose line style's category is Invisible Lines, then hides
        /// them the same way as text notes: temporarily unless the family is 2D.
        /// </summary>
        private void HideInvisibleLines(View targetView)
        {
            try
            {
                if (GaldarixSettings.BIMetageneralSettings.HideInvisibleLines)
                {
                    ICollection<ElementId> invisibleLinesIds = new FilteredElementCollector(targetView.Document)
                        .OfCategory(BuiltInCategory.OST_Lines)
                                .OfClass(typeof(CurveElement))
                                .WhereElementIsNotElementType()
                                .ToElements()
                                .Cast<CurveElement>()
                                .Where(c => c.LineStyle is GraphicsStyle)
                                .Where(c => (c.LineStyle as GraphicsStyle).GraphicsStyleCategory.Id.IntegerValue == (int)BuiltInCategory.OST_InvisibleLines)
                                .Select(e => e.Id).ToList();

                    if (Controls.GaldaRixCategoryInfo.GetGaldaRixCategoryType(targetView.Document.OwnerFamily.FamilyCategory.Id.IntegerValue) != Controls.GaldaRixCategoryType.TwoD)
                    {
                        targetView.HideElementsTemporary(invisibleLinesIds);
                    }
                    else
                    {
                        targetView.HideElements(invisibleLinesIds);
                    }

                    ForceHideWhenNotHidden(targetView, invisibleLinesIds);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Hides flip controls (Control elements) temporarily for non-2D families and permanently
        /// for 2D families. Nothing happens when the setting is off or no controls exist.
        /// </summary>
        private void HideFlipControls(View targetView)
        {
            try
            {
                if (GaldarixSettings.BIMetageneralSettings.HideFlipControls)
                {
                    ICollection<ElementId> controlIds = new FilteredElementCollector(targetView.Document)
                                                .OfClass(typeof(Autodesk.Revit.DB.Control))
                                                .WhereElementIsNotElementType()
                                                .ToElementIds();

                    if (controlIds.Count > 0)
                    {
                        if (Controls.GaldaRixCategoryInfo.GetGaldaRixCategoryType(GetOwnerFamilyCategoryId(targetView.Document)) != Controls.GaldaRixCategoryType.TwoD)
                        {
                            targetView.HideElementsTemporary(controlIds);
                        }
                        else
                        {
                            targetView.HideElements(controlIds);
                        }

                        ForceHideWhenNotHidden(targetView, controlIds);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Hides room calculation points when HideCalculationPoint is set, temporarily for non-2D
        /// families and permanently for 2D ones. When the setting is off, the method returns before
        /// touching the view.
        /// </summary>
        private void HideCalculationPoint(View targetView)
        {
            if (targetView == null)
            {
                return;
            }

            if (!GaldarixSettings.BIMetageneralSettings.HideCalculationPoint)
            {
                return;
            }

            try
            {
                if (targetView != null)
                {
                    ICollection<ElementId> calcPointIds = new FilteredElementCollector(targetView.Document)
                        .OfCategory(BuiltInCategory.OST_IOSRoomCalculationPoint)
                        .WhereElementIsNotElementType()
                        .ToElementIds();

                    if (calcPointIds.Count > 0)
                    {
                        if (GaldarixSettings.BIMetageneralSettings.HideCalculationPoint)
                        {
                            if (Controls.GaldaRixCategoryInfo.GetGaldaRixCategoryType(GetOwnerFamilyCategoryId(targetView.Document)) != Controls.GaldaRixCategoryType.TwoD)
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
        /// When HideImportedElements is set, turns on hiding of imported categories and hides the
        /// elements of the import object styles category. When the setting is off, it returns
        /// without changing anything. Views that disallow graphics overrides are left alone.
        /// </summary>
        private void HideOrUnhideImportedCategories(View targetView)
        {
            if (targetView == null)
            {
                return;
            }

            if (!GaldarixSettings.BIMetageneralSettings.HideImportedElements)
            {
                return;
            }

            try
            {
                if (targetView.AreGraphicsOverridesAllowed())
                {

                    IList<ElementId> hiddenElements = new FilteredElementCollector(targetView.Document)
                        .OfCategory(BuiltInCategory.OST_ImportObjectStyles)
                        .WhereElementIsNotElementType()
                        .ToElementIds().ToList();

                    if (GaldarixSettings.BIMetageneralSettings.HideImportedElements)
                    {
                        targetView.AreImportCategoriesHidden = true;

                        if (hiddenElements.Count > 0)
                        {
                            targetView.HideElements(hiddenElements);
                        }
                        ForceHideWhenNotHidden(targetView, hiddenElements);
                    }
                    else
                    {
                        targetView.AreImportCategoriesHidden = false;

                        if (hiddenElements.Count > 0)
                        {
                            targetView.UnhideElements(hiddenElements);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Hides or shows dimensions, reference planes, reference lines and reference points
        /// according to their settings, and always hides levels. A null view is replaced by the
        /// first view in the document, and that view is returned. Any failure is swallowed and the
        /// view is returned as far as it got.
        /// </summary>
        private View HideAnnotationCategories(Document targetFamilyDocument, View targetView)
        {
            try
            {
                if (targetView == null)
                {
                    var element = new FilteredElementCollector(targetFamilyDocument).OfClass(typeof(View)).FirstOrDefault();
                    if (element != null)
                    {
                        targetView = element as View;
                    }
                }
                if (targetView == null)
                {
                    return null;
                }

                IList<Category> categoriesToHide = new List<Category>();
                IList<Category> categoriesToUnhide = new List<Category>();
                if (GaldarixSettings.BIMetageneralSettings.HideDimensions)
                {
                    categoriesToHide.Add(Category.GetCategory(targetFamilyDocument, new ElementId(BuiltInCategory.OST_Dimensions)));
                }
                else
                {
                    categoriesToUnhide.Add(Category.GetCategory(targetFamilyDocument, new ElementId(BuiltInCategory.OST_Dimensions)));
                }

                if (GaldarixSettings.BIMetageneralSettings.HideRefPlanes)
                {
                    categoriesToHide.Add(Category.GetCategory(targetFamilyDocument, new ElementId(BuiltInCategory.OST_CLines)));
                }
                else
                {
                    categoriesToUnhide.Add(Category.GetCategory(targetFamilyDocument, new ElementId(BuiltInCategory.OST_CLines)));
                }

                if (GaldarixSettings.BIMetageneralSettings.HideRefLines)
                {
                    categoriesToHide.Add(Category.GetCategory(targetFamilyDocument, new ElementId(BuiltInCategory.OST_ReferenceLines)));
                }
                else
                {
                    categoriesToUnhide.Add(Category.GetCategory(targetFamilyDocument, new ElementId(BuiltInCategory.OST_ReferenceLines)));
                }

                if (GaldarixSettings.BIMetageneralSettings.HideRefPoints)
                {
                    categoriesToHide.Add(Category.GetCategory(targetFamilyDocument, new ElementId(BuiltInCategory.OST_ReferencePoints)));
                }
                else
                {
                    categoriesToUnhide.Add(Category.GetCategory(targetFamilyDocument, new ElementId(BuiltInCategory.OST_ReferencePoints)));
                }
                categoriesToHide.Add(Category.GetCategory(targetFamilyDocument, new ElementId(BuiltInCategory.OST_Levels)));

                //Show Or Hide Imported Elements
                HideOrUnhideImportedCategories(targetView);

                // In batch runs or for 3D families, categories are hidden or shown in the view
                // itself. Otherwise only the hide list is applied, by temporarily hiding its
                // elements, and the show list is not used.
                if (batchContext || categoryType == Controls.GaldaRixCategoryType.ThreeD)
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

                // The crop box is turned off here as well, so views from the 2D and sheet paths
                // also show the whole family.
                targetView.CropBoxVisible = false;
                targetView.CropBoxActive = false;
            }
            catch
            {
            }
            return targetView;
        }

        /// <summary>
        /// Sets each category's hidden state where the view allows it. Any category that still
        /// reports invisible afterwards is also hidden temporarily. This covers every category just
        /// hidden, and any category meant to be shown that stays invisible.
        /// </summary>
        private static void SetHiddenCategories(View targetView, IList<Category> categories, bool hide)
        {
            foreach (Category cat in categories)
            {
                if (targetView.CanCategoryBeHidden(cat.Id))
                {
                    targetView.SetCategoryHidden(cat.Id, hide);

                    if (!cat.get_Visible(targetView))
                    {
                        targetView.HideCategoryTemporary(cat.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Combines the categories into one OR filter and temporarily hides every non-type element
        /// of those categories in the document within this view. An empty list does nothing.
        /// </summary>
        private static void SetTempHiddenCategories(View targetView, IList<Category> categoriesToHide)
        {
            IList<ElementFilter> filterList = new List<ElementFilter>();

            foreach (Category hiddenCategory in categoriesToHide)
            {
                filterList.Add(new ElementCategoryFilter(hiddenCategory.Id));
            }

            if (filterList.Count > 0)
            {
                // use a LogicalOrFilter to combine ElementCategoryFilters

                LogicalOrFilter filter = new LogicalOrFilter(filterList);
                // collect all elements that pass any of the ctgFilters

                FilteredElementCollector collector = new FilteredElementCollector(targetView.Document);

                IList<ElementId> elementsToHide = collector
                    .WherePasses(filter)
                    .WhereElementIsNotElementType()
                    .ToElementIds().ToList();

                if (elementsToHide.Count > 0)
                {
                    targetView.HideElementsTemporary(elementsToHide);
                }
            }
        }

        /// <summary>
        /// Releases the export options shared by every SaveExternalImage call. The instance should
        /// not export images after this.
        /// </summary>
        public void Dispose()
        {
            ImageExportOptions.Dispose();
        }
    }
}
