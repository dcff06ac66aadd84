/*
 * Backs a dialog that moves categories between an "available" list and an "applied" list for one
 * entry of GaldaRix3DoverrideSettingsList. Both lists are built when the window loads, and all of
 * that loading happens only when Is3DCategories is true. The Add and Remove buttons edit the
 * chosen entry's AppliedCategories in place and shift the same GaldaRixCategoryInfo objects
 * between the two in-memory lists. After each edit, both lists are re-sorted by name and rebound
 * to their ListBoxes. OK closes the dialog with a true result, and the Enter key closes it with a
 * false result.
 */
using GaldaRix.Controls;
using Autodesk.Revit.DB;
using GaldaRix.ThemeManager;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GaldaRix.ThumbnailMaker.View
{
    public partial class AddCustomCategoriesDialog : Window
    {
        public GaldaRixSettings GaldaRixSettings { get; set; }
        private IList<GaldaRixCategoryInfo> AllAvailableCategoryInfoList { get; set; }
        private IList<GaldaRixCategoryInfo> AppliedCategoryInfoList { get; set; }
        /// <summary>
        /// Position of the entry being edited in GaldaRix3DoverrideSettingsList; every load, add
        /// and remove indexes that list with it.
        /// </summary>
        private int CurrentSelectedIndex { get; set; }
        public bool EnabledControls { get; set; }
        private bool Is3DCategories { get; set; }

        /// <summary>
        /// selectedIndex must be a valid position in GaldaRix3DoverrideSettingsList; it is used as
        /// an index there without a range check.
        /// </summary>
        public AddCustomCategoriesDialog(GaldaRixSettings targetGaldaRixSettings, int selectedIndex, bool is3D, bool enabledControls)
        {
            this.InitializeComponent();
            RevitParentWindow.SetRevitAsParent(this);
            this.GaldaRixSettings = targetGaldaRixSettings;
            CurrentSelectedIndex = selectedIndex;
            Is3DCategories = is3D;
            EnabledControls = enabledControls;
            ThemeManager.ThemeManager.SetResource(this.Resources);
        }
		
		/// <summary>
		/// The lists are built here rather than in the constructor. The available list is loaded
		/// before the applied one, and both read the settings passed to the constructor.
		/// </summary>
		private void AddCategoryWindow_Loaded(object sender, RoutedEventArgs e) 
		{
            RevitParentWindow.HideMinimizeMaximizeButton(this);
            AllAvailableCategoryInfoList = new List<GaldaRixCategoryInfo>();
            AppliedCategoryInfoList = new List<GaldaRixCategoryInfo>();
            LoadAvailableCategoryList();
            LoadAppliedCategoryList();
        }

        /// <summary>
        /// When Is3DCategories is false, both inputs stay empty, so the conversion receives an
        /// empty category list and an empty id list.
        /// </summary>
        private void LoadAppliedCategoryList()
        {
            IList<long> addedCategoryIds = new List<long>();
            IList<GaldaRixCategoryInfo> combinedCategoryList = new List<GaldaRixCategoryInfo>();
            if (Is3DCategories)
            {
                addedCategoryIds = GaldaRixSettings.GaldaRix3DoverrideSettingsList[CurrentSelectedIndex].AppliedCategoriesIds;
                combinedCategoryList = GaldaRixCategoryInfo.GetThreeDBIMetaCategories();
            }

            // The full set of 3D categories is passed together with the ids already applied to the
            // current entry.
            AppliedCategoryInfoList = GaldaRixCategoryInfo.ConvertToGaldaRixCategoryInfo(combinedCategoryList, addedCategoryIds);
            ReloadAppliedCategoryList();
        }

        /// <summary>
        /// The list is re-sorted by CategoryName and reassigned as ItemsSource, and Refresh redraws
        /// it. Adds and removes append items at the end, so without the sort they would appear
        /// unsorted.
        /// </summary>
        private void ReloadAppliedCategoryList()
        {
            AppliedCategoryInfoList = AppliedCategoryInfoList
                .OrderBy(p => p.CategoryName).ToList();
            lstAppliedCategoryList.ItemsSource = AppliedCategoryInfoList;
            lstAppliedCategoryList.Items.Refresh();
        }

        /// <summary>
        /// The list starts from every 3D category. The union of ids applied across all entries is
        /// passed as the "already used" input, and then the current entry's own ids are passed to
        /// narrow the list.
        /// </summary>
        private void LoadAvailableCategoryList()
        {
            if (Is3DCategories)
            {
                AllAvailableCategoryInfoList = GaldaRixCategoryInfo.GetThreeDBIMetaCategories();
                IList<long> addedCategoryIds = new List<long>();
                foreach (GaldaRixOverrideSettings overrideSettings in GaldaRixSettings.GaldaRix3DoverrideSettingsList)
                {
                    // Union drops duplicates. For example, entries with ids {1,2} and {2,3}
                    // accumulate to {1,2,3}.
                    addedCategoryIds = addedCategoryIds.Union(overrideSettings.AppliedCategoriesIds).ToList();
                }
                AllAvailableCategoryInfoList = GaldaRixCategoryInfo.GetGaldaRixWithAlreadyUsedWarnings(AllAvailableCategoryInfoList, addedCategoryIds);
                addedCategoryIds = GaldaRixSettings.GaldaRix3DoverrideSettingsList[CurrentSelectedIndex].AppliedCategoriesIds;
                AllAvailableCategoryInfoList = GaldaRixCategoryInfo.GetGaldaRixLeftCategories(AllAvailableCategoryInfoList, addedCategoryIds);
            }

            ReloadAvailableCategoryList();
        }

        private void ReloadAvailableCategoryList()
        {
            AllAvailableCategoryInfoList = AllAvailableCategoryInfoList
                .OrderBy(p => p.CategoryName).ToList();

            lstCategoryList.ItemsSource = AllAvailableCategoryInfoList;
            lstCategoryList.Items.Refresh();
        }

        /// <summary>
        /// Setting DialogResult closes a window shown with ShowDialog and makes that call return
        /// true.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
		{
            this.DialogResult = true;
		}

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (lstCategoryList.SelectedItems.Count > 0)
            {
                foreach (var item in lstCategoryList.SelectedItems)
                {
                    GaldaRixCategoryInfo newGaldaRixCategoryInfo = item as GaldaRixCategoryInfo;
                    // An item that is not a GaldaRixCategoryInfo returns from the whole handler.
                    // Any remaining selections and the two reloads are then skipped.
                    if (newGaldaRixCategoryInfo == null)
                    {
                        return;
                    }

                    // Items whose Id fails this check are left where they are: they are neither
                    // moved nor written to any settings entry.
                    if (PreviewManager.IsValidBuiltInCategory(newGaldaRixCategoryInfo.Id))
                    {
                        BuiltInCategory categoryEnum = (BuiltInCategory)newGaldaRixCategoryInfo.Id;

                        GaldaRixOverrideSettings overrideSetting = null;

                        if (Is3DCategories)
                        {
							// Is adding to the current selected item
                            foreach (GaldaRixOverrideSettings overrideSettings in GaldaRixSettings.GaldaRix3DoverrideSettingsList)
                            {
                                int existIndex = -1;
                                if (overrideSettings.ContainsCategory(newGaldaRixCategoryInfo.Id, out existIndex))
                                {
                                    overrideSettings.AppliedCategories.RemoveAt(existIndex);
                                }
                            }
                            overrideSetting = GaldaRixSettings.GaldaRix3DoverrideSettingsList[CurrentSelectedIndex];
                        }

                        // This guard keeps AppliedCategories free of duplicates when the category
                        // is already present.
                        if (!overrideSetting.AppliedCategories.Contains(categoryEnum))
                        {
                            overrideSetting.AppliedCategories.Add(categoryEnum);
                        }

                        // The "already used" warning is hidden because the category now belongs to
                        // the entry being edited.
                        newGaldaRixCategoryInfo.AlreadyAddedCategoryWarning = Visibility.Hidden;
                        AllAvailableCategoryInfoList.Remove(newGaldaRixCategoryInfo);
                        AppliedCategoryInfoList.Add(newGaldaRixCategoryInfo);
                    }
                }

                // Both lists are reloaded so that the moved items are re-sorted and the bindings
                // redrawn.
                ReloadAppliedCategoryList();
                ReloadAvailableCategoryList();
            }
            else
            {
                MessageBox.Show("Please select an item to add.");
            }
        }

        /// <summary>
        /// Each selected item is moved back to the available list. Only the current entry's
        /// AppliedCategories is edited, and that happens only for ids that pass the built-in
        /// category check.
        /// </summary>
        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            if (lstAppliedCategoryList.SelectedItems.Count > 0)
            {
                foreach (var item in lstAppliedCategoryList.SelectedItems)
                {
                    GaldaRixCategoryInfo newGaldaRixCategoryInfo = item as GaldaRixCategoryInfo;
                    if (PreviewManager.IsValidBuiltInCategory(newGaldaRixCategoryInfo.Id))
                    {
                        BuiltInCategory categoryEnum = (BuiltInCategory)newGaldaRixCategoryInfo.Id;
                        GaldaRixOverrideSettings overrideSetting = GaldaRixSettings.GaldaRix3DoverrideSettingsList[CurrentSelectedIndex];
                        if (overrideSetting.AppliedCategories.Contains(categoryEnum))
                        {
                            overrideSetting.AppliedCategories.Remove(categoryEnum);
                        }
                    }

                    // The item returns to the available list even when its Id fails the check,
                    // because this step is outside the if block.
                    AllAvailableCategoryInfoList.Add(newGaldaRixCategoryInfo);
                    AppliedCategoryInfoList.Remove(newGaldaRixCategoryInfo);
                }

                ReloadAppliedCategoryList();
                ReloadAvailableCategoryList();
            }
            else
            {
                MessageBox.Show("Please select an item to remove.");
            }
        }

        #region ScrollViewerPerformance

        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scv = sender as ScrollViewer;
            if (scv != null)
            {
                // Delta is halved with integer division, so a wheel notch of 120 moves the view up
                // by 60. Setting Handled stops the default scroll from also running.
                scv.ScrollToVerticalOffset(scv.VerticalOffset - (e.Delta / 2));
                e.Handled = true;
            }
        }

        #endregion

        private void AddCategoryWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter closes the dialog with a false result, the same outcome as cancelling.
                this.DialogResult = false;
            }
        }
    }
}
