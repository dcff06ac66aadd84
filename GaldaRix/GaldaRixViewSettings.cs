/*
 * Observable settings for one rendered view: view type, display style, detail level, scale, a
 * background choice and three packed colors. The constructor applies defaults through the property
 * setters, so notifications and dependent logic run just as for later edits. Each enum property
 * has an int twin marked XmlIgnore, which reads the enum as a small index and writes it back
 * through a private Set helper. The enum setter notifies its twin, so a change from either side
 * refreshes both. Changing the view type recomputes whether a background applies and, for
 * FloorPlan, resets the background choice, which in turn refreshes BackgroundName.
 */
using Autodesk.Revit.DB;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Xml.Serialization;

namespace GaldaRix;

public class GaldaRixViewSettings : ObservableObject
{
    private Autodesk.Revit.DB.DisplayStyle displayStyle;
    private Autodesk.Revit.DB.ViewDetailLevel detailLevel;
    private GaldaRixScale galdarixScale;
    /// <summary>
    /// The three color fields hold the packed form red + green*256 + blue*65536 produced by
    /// ColorUtils.ConvertRevitColorToValue.
    /// </summary>
    private int skyColorValue;
    private int horizonColorValue;
    private int groundColorValue;
    // Starts true: the default view type, TopFrontRight, is the field's own default and 3D, so
    // its setter returns early and does not set this.
    private bool isBackgroundApplicable = true;

    public GaldaRixViewSettings()
    {
        SetDefaultSettings();
    }
    private void SetDefaultSettings()
    {
        GaldarixViewType = GaldaRixViewType.TopFrontRight;
        DisplayStyle = Autodesk.Revit.DB.DisplayStyle.Realistic;
        DetailLevel = Autodesk.Revit.DB.ViewDetailLevel.Fine;
        GaldaRixScale = GaldaRixScale.Twentyfour;
        // Background3D is already 0 here, so its setter returns early and BackgroundName keeps its
        // "None" initializer.
        Background3D = 0;

        // Example: (189, 209, 208) packs to 189 + 209*256 + 208*65536 = 13685181.
        SkyColorValue = ColorUtils.ConvertRevitColorToValue(189, 209, 208);
        // Example: (242, 242, 242) packs to 242 * 65793 = 15921906.
        HorizonColorValue = ColorUtils.ConvertRevitColorToValue(242, 242, 242);
        // Example: (165, 165, 165) packs to 165 * 65793 = 10855845.
        GroundColorValue = ColorUtils.ConvertRevitColorToValue(165, 165, 165);
    }

    public GaldaRixViewType GaldarixViewType
    {
        get { return galdarixViewType; }
        set
        {
            if (galdarixViewType == value) return;
            galdarixViewType = value;
            // The int twin is notified first so controls bound to the index also refresh when the
            // enum is set directly.
            OnPropertyChanged(nameof(GaldaRixViewTypeHashCode));
            OnPropertyChanged(nameof(GaldarixViewType));
            // A background applies to every view type except FloorPlan.
            IsBackgroundApplicable = galdarixViewType != GaldaRixViewType.FloorPlan;
            OnPropertyChanged(nameof(IsBackgroundApplicable));
            if (!IsBackgroundApplicable)
            {
                // Going through the Background3D setter also sets BackgroundName back to "None".
                Background3D = 0;
            }
        }
    }
    private GaldaRixViewType galdarixViewType;

    public Autodesk.Revit.DB.DisplayStyle DisplayStyle
    {
        get => displayStyle;
        set
        {
            if (displayStyle == value) return;
            displayStyle = value;
            OnPropertyChanged(nameof(GaldaRixDisplayStyleHashCode));
            OnPropertyChanged(nameof(DisplayStyle));
        }
    }

    public Autodesk.Revit.DB.ViewDetailLevel DetailLevel
    {
        get => detailLevel;
        set
        {
            if (detailLevel == value) return;
            detailLevel = value;
            OnPropertyChanged(nameof(GaldaRixDetailLevelHashCode));
            OnPropertyChanged(nameof(DetailLevel));
        }
    }

    public GaldaRixScale GaldaRixScale
    {
        get => galdarixScale;
        set
        {
            if (galdarixScale == value) return;
            galdarixScale = value;
            OnPropertyChanged(nameof(GaldaRixScaleHashCode));
            OnPropertyChanged(nameof(GaldaRixScale));
        }
    }

    public int Background3D
    {
        get
        {
            return background3D;
        }
        set
        {
            if (background3D == value) return;
            background3D = value;
            // BackgroundName is derived from the number each time it changes; e.g. 2 gives
            // "Gradient", and any value outside 0 to 3 gives "None".
            BackgroundName = GetBackgroundName();
            OnPropertyChanged(nameof(Background3D));
        }
    }
    private int background3D;

    public string BackgroundName
    {
        get
        {
            return backgroundName;
        }
        set
        {
            // Ordinal comparison, so names differing only in case still count as a change.
            if (string.Equals(backgroundName, value, StringComparison.Ordinal)) return;
            backgroundName = value;
            OnPropertyChanged(nameof(BackgroundName));
        }
    }

    private string backgroundName = "None";

    public int SkyColorValue
    {
        get => skyColorValue;
        set
        {
            if (skyColorValue == value) return;
            skyColorValue = value;
            OnPropertyChanged(nameof(SkyColorValue));
        }
    }

    public int HorizonColorValue
    {
        get => horizonColorValue;
        set
        {
            if (horizonColorValue == value) return;
            horizonColorValue = value;
            OnPropertyChanged(nameof(HorizonColorValue));
        }
    }

    public int GroundColorValue
    {
        get => groundColorValue;
        set
        {
            if (groundColorValue == value) return;
            groundColorValue = value;
            OnPropertyChanged(nameof(GroundColorValue));
        }
    }

    public bool IsBackgroundApplicable
    {
        get => isBackgroundApplicable;
        set
        {
            if (isBackgroundApplicable == value) return;
            isBackgroundApplicable = value;
            OnPropertyChanged(nameof(IsBackgroundApplicable));
        }
    }

    [XmlIgnore]
    public int GaldaRixViewTypeHashCode
    {
        get
        {
            // For an enum, GetHashCode is the hash of its underlying value, which for an
            // int-backed enum is the number itself; SetViewType casts an int back the same way.
            return GaldarixViewType.GetHashCode();
        }
        set
        {
            // Comparing against the current index avoids reassigning the enum when a binding
            // writes back the value it just read.
            if (GaldaRixViewTypeHashCode == value) return;
            SetViewType(value);
            OnPropertyChanged(nameof(GaldaRixViewTypeHashCode));
        }
    }

    [XmlIgnore]
    public int GaldaRixDisplayStyleHashCode
    {
        get
        {
            return GetGaldaRixDisplayStyleHashCode();
        }
        set
        {
            if (GaldaRixDisplayStyleHashCode == value) return;
            SetGaldarixDisplayStyle(value);
            OnPropertyChanged(nameof(GaldaRixDisplayStyleHashCode));
        }
    }

    [XmlIgnore]
    public int GaldaRixDetailLevelHashCode
    {
        get
        {
            return GetGaldaRixDetailLevelHashCode();
        }
        set
        {
            if (GaldaRixDetailLevelHashCode == value) return;
            SetGaldarixDetailLevel(value);
            OnPropertyChanged(nameof(GaldaRixDetailLevelHashCode));
        }
    }

    [XmlIgnore]
    public int GaldaRixScaleHashCode
    {
        get
        {
            return GetGaldarixScaleHashCode();
        }
        set
        {
            if (GaldaRixScaleHashCode == value) return;
            SetGaldarixScale(value);
            OnPropertyChanged(nameof(GaldaRixScaleHashCode));
        }
    }

    /// <summary>
    /// Index order is Wireframe 0, HLR 1, ShadingWithEdges 2, FlatColors 3, Realistic 4; any other
    /// style reads as 1, the same as HLR, and SetGaldarixDisplayStyle uses the same table in
    /// reverse.
    /// </summary>
    private int GetGaldaRixDisplayStyleHashCode()
    {
        if (DisplayStyle == Autodesk.Revit.DB.DisplayStyle.Wireframe) return 0;

        if (DisplayStyle == Autodesk.Revit.DB.DisplayStyle.HLR) return 1;

        if (DisplayStyle == Autodesk.Revit.DB.DisplayStyle.ShadingWithEdges) return 2;

        if (DisplayStyle == Autodesk.Revit.DB.DisplayStyle.FlatColors) return 3;

        if (DisplayStyle == Autodesk.Revit.DB.DisplayStyle.Realistic) return 4;
        else return 1; // HLR default
    }



    private int GetGaldaRixDetailLevelHashCode()
    {
        // The offset lines this up with SetGaldarixDetailLevel's indexes 0 Coarse, 1 Medium, 2
        // Fine.
        return (int)DetailLevel - 1;
    }

    private int GetGaldarixScaleHashCode() { return this.GaldaRixScale.GetHashCode(); }

    private void SetViewType(int targetHashCode)
    {
        // Any int is cast first, then an undefined value is replaced by TopFrontRight; e.g. 99
        // ends as TopFrontRight. The setter fires in between, so FloorPlan-related background
        // logic sees the cast value first.
        GaldarixViewType = (GaldaRixViewType)targetHashCode;
        if (!Enum.IsDefined(typeof(GaldaRixViewType), GaldarixViewType))
        {
            GaldarixViewType = GaldaRixViewType.TopFrontRight;
        }
        OnPropertyChanged(nameof(GaldarixViewType));
    }

    /// <summary>
    /// Indexes 0 to 4 follow the table in GetGaldaRixDisplayStyleHashCode; anything else falls back
    /// to HLR.
    /// </summary>
    private void SetGaldarixDisplayStyle(int targetHashCode)
    {
        if (targetHashCode == 0)
        {
            DisplayStyle = Autodesk.Revit.DB.DisplayStyle.Wireframe;
        }

        else if (targetHashCode == 1)
        {
            DisplayStyle = Autodesk.Revit.DB.DisplayStyle.HLR;
        }
        else if (targetHashCode == 2)
        {
            DisplayStyle = Autodesk.Revit.DB.DisplayStyle.ShadingWithEdges;
        }
        else if (targetHashCode == 3)
        {
            DisplayStyle = Autodesk.Revit.DB.DisplayStyle.FlatColors;
        }
        else if (targetHashCode == 4)
        {
            DisplayStyle = Autodesk.Revit.DB.DisplayStyle.Realistic;
        }
        else
        {
            DisplayStyle = Autodesk.Revit.DB.DisplayStyle.HLR;
        }

        OnPropertyChanged(nameof(DisplayStyle));
    }

    /// <summary>
    /// Indexes 0 to 2 map to Coarse, Medium and Fine; any other value, including negatives, falls
    /// back to Coarse.
    /// </summary>
    private void SetGaldarixDetailLevel(int targetDetailLevel)
    {

        if (targetDetailLevel == 0)
        {
            DetailLevel = Autodesk.Revit.DB.ViewDetailLevel.Coarse;
        }
        else if (targetDetailLevel == 1)
        {
            DetailLevel = Autodesk.Revit.DB.ViewDetailLevel.Medium;
        }
        else if (targetDetailLevel == 2)
        {
            DetailLevel = Autodesk.Revit.DB.ViewDetailLevel.Fine;
        }
        else
        {
            DetailLevel = Autodesk.Revit.DB.ViewDetailLevel.Coarse;
        }

        OnPropertyChanged(nameof(DetailLevel));
    }



    private void SetGaldarixScale(int targetScale)
    {
        // The int is cast with no range check, so an undefined number is stored as is.
        GaldaRixScale = (GaldaRixScale)targetScale;
    }

    /// <summary>
    /// Maps the background index to its display name: 0 None, 1 Sky, 2 Gradient, 3 Image, anything
    /// else None.
    /// </summary>
    private string GetBackgroundName()
    {
        switch (Background3D)
        {
            case 0: return "None";
            case 1: return "Sky";
            case 2: return "Gradient";
            case 3: return "Image";
            default: return "None";
        }

    }

}
