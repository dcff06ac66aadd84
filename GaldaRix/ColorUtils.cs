using System.Linq;
using System.Windows.Media;
using RevitColor = Autodesk.Revit.DB.Color;

namespace GaldaRix;

/// <summary>
/// Two integer encodings are used here: the packed form red + green*256 + blue*65536, and
/// System.Drawing RGB values (red in bits 16 to 23, no alpha) from ToColorValue.
/// </summary>
public class ColorUtils
{
    public static string GetNameColor(System.Windows.Media.Color color)
    {
        // Reflection compares against every static color in Colors and returns the first match by
        // property order.
        var colorProperty = typeof(System.Windows.Media.Colors).GetProperties().FirstOrDefault((p) => (System.Windows.Media.Color)p.GetValue(p) == color);

        // Return color found or RGB values
        return colorProperty != null ? colorProperty.Name : $"RGB {color.R}-{color.G}-{color.B}";
    }

    /// <summary>
    /// -1 marks an invalid color and gives an empty name.
    /// </summary>
    public static string GetNameOfColor(int value)
    {
        if (value == -1)
        {
            return string.Empty; // Invalid color
        }
        return GetNameOfColor(AsMediaColorFromRevitColor(value));
    }
    public static string GetColorName(int colorValue)
    {

        var color = ColorUtils.GetColorFromRevitColor(colorValue);

        var colorProperty = typeof(System.Windows.Media.Colors).GetProperties().FirstOrDefault(p => (Color)p.GetValue(p) == color);

        // Return color found or RGB values
        return colorProperty != null ? colorProperty.Name : $"RGB {color.R}-{color.G}-{color.B}";
    }
    public static string GetNameOfColor(System.Windows.Media.Color color)
    {
        string colorExpression = string.Empty;
        var colorProperty = typeof(System.Windows.Media.Colors).GetProperties().FirstOrDefault((p) => (System.Windows.Media.Color)p.GetValue(p) == color);

        // Return color found or RGB values
        colorExpression = colorProperty != null ? colorProperty.Name : $"RGB {color.R}-{color.G}-{color.B}";

        // Aqua, Lime and Fuchsia share RGB values with Cyan, Green and Magenta; the reflection
        // lookup can return either name, so the names are normalized here.
        if (colorExpression == "Aqua")
        {
            return "Cyan";
        }
        else if (colorExpression == "Lime")
        {
            return "Green";
        }

        else if (colorExpression == "Fuchsia")
        {
            return "Magenta";
        }

        return colorExpression;
    }

    /// <summary>
    /// Converts Rgb color to color value
    /// </summary>
    /// <param name="red"></param>
    /// <param name="green"></param>
    /// <param name="blue"></param>
    /// <returns>The computed color value.</returns>
    public static int ConvertRevitColorToValue(int red, int green, int blue)
    {
        // Red sits in the low byte; for example 242, 242, 242 gives 15921906. Components above 255
        // spill into the next channel.
        return red + (green << 8) + (blue << 16);
    }

    /// <summary>
    /// Gets a media color from a revit color
    /// </summary>
    /// <param name="colorValue"></param>
    ///  <returns>The computed media color value.</returns>
    public static System.Windows.Media.Color GetColorFromRevitColor(int colorValue)
    {
        var revitColor = GetRevitColor(colorValue);
        return System.Windows.Media.Color.FromRgb(revitColor.Red, revitColor.Green, revitColor.Blue);
    }

    /// <summary>
    /// Gets Revit color value from Color value.
    /// </summary>
    /// <param name="value">The color value.</param>
    /// <returns>The computed <see cref="RevitColor"/> value.</returns>
    public static Autodesk.Revit.DB.Color? AsRevitColor(int? value)
    {
        // If there is no color, return null
        if (value is null)
            return null;

        // If the value is -1, return an invalid color
        if (value?.Equals(-1) ?? false)
            return Autodesk.Revit.DB.Color.InvalidColorValue;

        // Convert r,g and b to scale up to 255
        var rgb = System.Drawing.Color.FromArgb(value!.Value);
        // FromArgb reads the value as ARGB with red in bits 16 to 23, the opposite byte order from
        // ConvertRevitColorToValue.
        return new Autodesk.Revit.DB.Color(rgb.R, rgb.G, rgb.B);
    }

    /// <summary>
    /// Gets Revit color value from color value.
    /// </summary>
    /// <param name="colorValue">The color value.</param>
    /// <returns>The computed <see cref="RevitColor"/> value.</returns>
    public static Autodesk.Revit.DB.Color GetRevitColor(int colorValue)
    {
        // Get the red value
        byte red = (byte)(colorValue % 256);

        // Get the green value
        int G = colorValue / 256;
        // Worked example: 13685181 gives red 189, then 53457 / 256 gives green 209 and blue 208.
        byte green = (byte)(G % 256);

        // Get the blue value (cast this to a color to convert it back to values from 0..255)
        byte blue = (byte)(G / 256 % 256);
        return new Autodesk.Revit.DB.Color(red, green, blue);
    }

    /// <summary>
    /// Gets Media color from RevitColorValue.
    /// </summary>
    /// <param name="value">The RevitColorValue.</param>
    /// <returns>The computed <see cref="Color"/> value.</returns>
    public static Color AsMediaColorFromRevitColor(int value)
    {
        // Goes through AsRevitColor, which uses ARGB byte order, so feeding it a packed red-low
        // value swaps red and blue.
        return ConvertToMediaColorFromRevitColor(ColorUtils.AsRevitColor(value));
    }


    /// <summary>
    /// Extract RGB components out of Revit color
    /// </summary>
    /// <param name="revitColor">The RevitColor</param>
    /// <returns>The computed <see cref="Color"/> value.</returns>
    public static Color ConvertToMediaColorFromRevitColor(RevitColor revitColor)
    {
        return System.Windows.Media.Color.FromRgb(revitColor.Red, revitColor.Green, revitColor.Blue);
    }

    /// <summary>
    /// Convert base on Rbg value to ColorValue
    /// </summary>
    /// <param name="red"></param>
    /// <param name="green"></param>
    /// <param name="blue"></param>
    /// <returns></returns>
    public static int ToColorValue(int red, int green, int blue)
    {
        // The alpha byte is dropped, so white gives 16777215 and never the invalid marker -1.
        return System.Drawing.Color.FromArgb(red, green, blue).ToArgb() & 0xFFFFFF;
    }

    /// <summary>
    /// Convert base on RevitColor value to ColorValue
    /// </summary>
    /// <param name="revitColor"></param>
    /// <returns></returns>
    public static int ToColorValue(RevitColor revitColor)
    {
        if (!revitColor.IsValid)
            return -1;

        return ToColorValue(revitColor.Red, revitColor.Green, revitColor.Blue);
    }
    /// <summary>
    /// Converts Revit color to corresponding colorValue
    /// </summary>
    /// <param name="revitColor"></param>
    /// <returns>The computed color value.</returns>
    public static int ConvertToColorValueFromRevitColor(Autodesk.Revit.DB.Color revitColor)
    {
        var color = System.Windows.Media.Color.FromRgb(revitColor.Red, revitColor.Green, revitColor.Blue);
        // Produces the packed red-low form, unlike ToColorValue.
        return ConvertRevitColorToValue(color.R, color.G, color.B);
    }

}
