/*
 * Turns enum values into display text. Description prefers a [Description] attribute and otherwise
 * title-cases the member name, and GetAllValuesAndDescriptions pairs every value of an enum type
 * with that text for binding.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace GaldaRix.Views.Converters
{
    public static class EnumHelper
    {
        public static string Description(this Enum value)
        {
            // value must be a single named member. For a combined flags value or an undefined
            // number, ToString gives no field name, GetField returns null and this line throws.
            var DescriptionAttributes = value.GetType().
                GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (DescriptionAttributes.Any())
                return (DescriptionAttributes.First() as DescriptionAttribute).Description;

            // If no description is found, the least we can do is replace underscores with spaces
            TextInfo ti = CultureInfo.CurrentCulture.TextInfo;
            // E.g. LARGE_PANEL becomes "large panel" and then "Large Panel", with casing rules
            // taken from the current culture.
            return ti.ToTitleCase(ti.ToLower(value.ToString().Replace("_", " ")));
        }

        public static IEnumerable<ValueDescription> GetAllValuesAndDescriptions(Type t)
        {
            if (!t.IsEnum)
                throw new ArgumentException($"{nameof(t)} must be an enum type");

            // Values arrive in Enum.GetValues order, and ToList materializes the list so each
            // Description is computed once.
            return Enum.GetValues(t).Cast<Enum>().Select((e) => new ValueDescription() { Value = e, Description = e.Description() }).ToList();
        }
    }

    public class ValueDescription
    {
        public object Value { get; internal set; }
        public object Description { get; internal set; }
    }
}
