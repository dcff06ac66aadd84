/*
 * Holds the application's settings: general settings, a default 3D and a default 2D view setting,
 * and an ordered list of per-category 3D overrides, plus selection state for the override grid.
 * Every setter skips a value equal to the current one and otherwise raises PropertyChanged.
 * GetViewSettings resolves which settings apply to a category: for 3D the first override whose
 * categories include the id wins, falling back to the 3D default, while every other type gets the
 * 2D default. The constructor creates all parts, so none of them is null after construction.
 */
using Autodesk.Revit.DB;
using GaldaRix.Controls;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;

namespace GaldaRix;

#region Documentation

/// <summary>
/// GaldaRixSettings is responsible for all the settings update of the application
/// </summary>

#endregion

public class GaldaRixSettings : INotifyPropertyChanged
{
    private BIMetageneralSettings generalSettings;
    private GaldaRixViewSettings viewSettings3D;
    private GaldaRixViewSettings viewSettings2D;
    /// <summary>
    /// Order in this collection decides precedence, because GetViewSettings returns the first
    /// override that contains the category.
    /// </summary>
    private ObservableCollection<GaldaRixOverrideSettings> overrideSettingsList3D;
    private bool isCloudFile;
    private bool isOverride;
    private GaldaRixOverrideSettings grid3DCustomSelectedItem;

    public BIMetageneralSettings BIMetageneralSettings
    {
        get => generalSettings;
        set
        {
            // Assigning the same value again returns here without raising PropertyChanged; the
            // same guard is repeated in each setter below.
            if (Equals(generalSettings, value)) return;
            generalSettings = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(BIMetageneralSettings)));
        }
    }

    public GaldaRixViewSettings GaldaRix3DViewSettings
    {
        get => viewSettings3D;
        set
        {
            if (Equals(viewSettings3D, value)) return;
            viewSettings3D = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(GaldaRix3DViewSettings)));
        }
    }
    public GaldaRixViewSettings GaldaRix2DViewSettings
    {
        get => viewSettings2D;
        set
        {
            if (Equals(viewSettings2D, value)) return;
            viewSettings2D = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(GaldaRix2DViewSettings)));
        }
    }

    public ObservableCollection<GaldaRixOverrideSettings> GaldaRix3DoverrideSettingsList
    {
        get => overrideSettingsList3D;
        set
        {
            if (Equals(overrideSettingsList3D, value)) return;
            overrideSettingsList3D = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(GaldaRix3DoverrideSettingsList)));
        }
    }

    public bool IsCloudFile
    {
        get => isCloudFile;
        set
        {
            if (isCloudFile == value) return;
            isCloudFile = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsCloudFile)));
        }
    }

    public bool IsOverride
    {
        get => isOverride;
        set
        {
            if (isOverride == value) return;
            isOverride = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsOverride)));
        }
    }

    public GaldaRixOverrideSettings Grid3DCustomSelectedItem
    {
        get => grid3DCustomSelectedItem;
        set
        {
            if (Equals(grid3DCustomSelectedItem, value)) return;
            grid3DCustomSelectedItem = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Grid3DCustomSelectedItem)));
        }
    }

    /// <summary>
    /// Index of the selected row in the 3D override grid, kept alongside the selected item; the
    /// backing field starts at 0.
    /// </summary>
    public int Grid3DCustomSelectedIndex
    {
        get => grid3DCustomSelectedIndex;
        set
        {
            if (grid3DCustomSelectedIndex == value) return;
            grid3DCustomSelectedIndex = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Grid3DCustomSelectedIndex)));
        }
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int grid3DCustomSelectedIndex = 0;


    public GaldaRixSettings()
    {
        // Both view settings are created with the GaldaRixViewSettings defaults (Realistic display
        // style); only the 2D one is then switched to HLR, so the two defaults differ in display
        // style.
        BIMetageneralSettings = new();
        GaldaRix3DViewSettings = new GaldaRixViewSettings();
        GaldaRix3DoverrideSettingsList = new ObservableCollection<GaldaRixOverrideSettings>();
        GaldaRix2DViewSettings = new GaldaRixViewSettings();
        GaldaRix2DViewSettings.DisplayStyle = DisplayStyle.HLR;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// The int category id is widened to long when passed to ContainsCategory, matching the long
    /// ids built from BuiltInCategory values.
    /// </summary>
    public GaldaRixViewSettings GetViewSettings(int categoryId, GaldaRixCategoryType categoryType)
    {

        if (categoryType == GaldaRixCategoryType.ThreeD)
        {
            foreach (var overrideSettings in GaldaRix3DoverrideSettingsList)
            {
                // The first override containing the id is returned and the found position is
                // discarded; later overrides with the same category are never reached.
                if (overrideSettings.ContainsCategory(categoryId, out int _))
                {
                    return overrideSettings;
                }
            }
            return GaldaRix3DViewSettings;
        }
        else
        {
            // Any category type other than ThreeD takes the 2D default directly, with no override
            // lookup.
            return GaldaRix2DViewSettings;
        }

    }

    /// <summary>
    /// Replaces the whole default object through the property setter, so listeners are notified
    /// only when a different instance is assigned.
    /// </summary>
    public void SetDefaultViewSettings(GaldaRixCategoryType categoryType, GaldaRixViewSettings viewSettings)
    {
        if (categoryType == GaldaRixCategoryType.ThreeD)
        {
            GaldaRix3DViewSettings = viewSettings;
        }
        else
        {
            GaldaRix2DViewSettings = viewSettings;
        }
    }

    /// <summary>
    /// The null-conditional call means raising a change with no subscribers does nothing.
    /// </summary>
    protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
    {
        PropertyChanged?.Invoke(this, eventArgs);
    }
}
