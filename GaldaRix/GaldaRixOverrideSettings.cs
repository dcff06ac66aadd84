/*
 * A view-settings object that also carries the list of built-in categories it applies to. It
 * exposes those categories as numeric ids and as a display label, and can find where an id sits in
 * the list. The ids and the label are both computed from the list on each read, so assigning a new
 * list raises notifications for all three properties.
 */
using Autodesk.Revit.DB;
using GaldaRix.Controls;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GaldaRix;

public class GaldaRixOverrideSettings : GaldaRixViewSettings
{
    private List<BuiltInCategory> appliedCategories;

    public List<BuiltInCategory> AppliedCategories
    {
        get => appliedCategories;
        set
        {
            // Equals stops a repeat assignment of the same list from notifying, so adding to the
            // current list in place raises nothing; only assigning a list makes bound ids and
            // label refresh.
            if (Equals(appliedCategories, value)) return;
            appliedCategories = value;
            OnPropertyChanged(nameof(AppliedCategoriesIds));
            OnPropertyChanged(nameof(AppliedCategoriesLabel));
            OnPropertyChanged(nameof(AppliedCategories));
        }
    }

    [XmlIgnore]
    public List<long> AppliedCategoriesIds
    {
        get
        {
            // A new list is built on every read by casting each category enum to long, so callers
            // get a snapshot rather than a live view.
            return GetCategoryIds();
        }
    }


    [XmlIgnore]
    public string AppliedCategoriesLabel
    {
        get
        {
            return GetAppliedCategoriesLabel();
        }
        set
        {
            if (_AppliedCategoriesLabel != value)
            {
                _AppliedCategoriesLabel = value;
                OnPropertyChanged(nameof(AppliedCategoriesLabel));
            }
        }
    }
    private string _AppliedCategoriesLabel;
    public GaldaRixOverrideSettings()
    {
        AppliedCategories = new List<BuiltInCategory>();
    }

    /// <summary>
    /// Linear scan in list order; position is the zero-based index of the first match and stays -1
    /// when absent. Example: categories [A, B] with target equal to B's id returns true with
    /// position 1.
    /// </summary>
    public bool ContainsCategory(long targetCategoryId, out int position)
    {
        position = -1;
        int currentIndex = -1;

        foreach (var id in AppliedCategoriesIds)
        {
            currentIndex++;
            if (targetCategoryId == id)
            {
                position = currentIndex;
                return true; // Category is found
            }
        }
        return false; // Category is not found
    }
    private List<long> GetCategoryIds()
    {
        var result = new List<long>();
        foreach (var category in AppliedCategories)
        {
            result.Add((long)category);
        }
        return result;
    }

    public string GetAppliedCategoriesLabel()
    {
        if (AppliedCategories.Count <= 0)
        {
            return "<None>";
        }
        else if (AppliedCategories.Count == 1)
        {

            // With exactly one category, the label is the CategoryName of the first entry that the
            // conversion returns for the id list against the meta categories.
            return GaldaRixCategoryInfo.ConvertToGaldaRixCategoryInfo(GaldaRixCategoryInfo.GetThreeDBIMetaCategories(), AppliedCategoriesIds)[0].CategoryName;
        }

        // Two or more categories give a count label, e.g. three gives "<Multiple (3)>".
        return $"<Multiple ({AppliedCategories.Count})>";
    }

}
