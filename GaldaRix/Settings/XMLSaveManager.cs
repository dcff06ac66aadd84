/*
 * Writes a GaldaRixSettings object to XML in the layout XMLLoadManager reads back. SaveXmlSettings
 * opens the target, writes the GaldaRix root, fills ThreeD with the default 3D node and one Custom
 * node per override, TwoD with the default 2D node, then the general Settings node, and closes the
 * root. Every helper writes onto the same XmlWriter in that sequence, so each must leave its
 * elements balanced. View choices are stored as numeric codes and most flags as 1 or 0; nothing is
 * caught here, so a write failure reaches the caller.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace GaldaRix.Settings
{
    /// <summary>
    /// Stateless: every member is static and works only on the settings and writer passed in.
    /// </summary>
    internal class XMLSaveManager
    {
        /// <summary>
        /// Creates or overwrites targetXmlFile in full with no merge of existing content; the
        /// loader calls it during first-run setup and the cloud refresh, each inside a try.
        /// </summary>
        public static void SaveXmlSettings(GaldaRixSettings targetGaldarixSettings, string targetXmlFile)
        {
            var settings = new XmlWriterSettings();
            // XmlDocument.Load does not require an XML declaration, so the loader still parses the
            // file.
            settings.OmitXmlDeclaration = true;
            settings.Indent = true;
            // Entitize writes line breaks inside values as character references, so a multi-line
            // value such as CustomViewName keeps its breaks on reparse instead of having them
            // normalised to spaces in the attribute.
            settings.NewLineHandling = NewLineHandling.Entitize;
            // The using block disposes the writer, closing the file even when a helper throws.
            using (XmlWriter writer = XmlWriter.Create(targetXmlFile, settings))
            {
                // The root must be named GaldaRix: the loader returns defaults when it cannot find
                // this node.
                writer.WriteStartElement("GaldaRix");


                // Write 3D Node
                writer.WriteStartElement("ThreeD");
                // Default comes before the Custom nodes; both sit under ThreeD, where the loader
                // looks up Default and collects every Custom child.
                XMLSaveManager.WriteDefault3dNode(targetGaldarixSettings, writer);
                XMLSaveManager.Write3dCustomNodes(targetGaldarixSettings, writer);
                writer.WriteEndElement();


                // Write 2D Node
                writer.WriteStartElement("TwoD");
                // TwoD holds only a Default node; neither side has custom overrides for 2D.
                XMLSaveManager.WriteDefault2dNode(targetGaldarixSettings, writer);
                writer.WriteEndElement();

                // Write General Settings Node
                XMLSaveManager.WriteGeneralSettings(targetGaldarixSettings, writer);

                // Closes the GaldaRix root; Flush pushes buffered output before the using block
                // disposes the writer.
                writer.WriteEndElement();
                writer.Flush();
            }
        }

        /// <summary>
        /// Writes the general settings node.
        /// </summary>
        /// <param name="writer">The writer.</param>
        private static void WriteGeneralSettings(GaldaRixSettings targetGaldarixSettings, XmlWriter writer)
        {
            // ConfigureSettings looks up each element below by name, so names must match it
            // exactly, including SmoothLines for SmoothEdges, ProjectVisibility for
            // ProjectVisibily, HideHosts for HideHostElements and HideConnector for
            // HideConnectors.
            writer.WriteStartElement("Settings");

            // View carries four attributes rather than child elements, and the loader reads all
            // four back as attributes of View.
            writer.WriteStartElement("View");
            writer.WriteStartAttribute("Name");
            writer.WriteValue(targetGaldarixSettings.BIMetageneralSettings.CustomViewName);
            writer.WriteEndAttribute();
            writer.WriteStartAttribute("Expansion");
            // Written as stored, without the 10 to 200 clamp, which the loader applies on the next
            // read; XmlWriter formats doubles culture-invariantly, so 110 is written as 110 under
            // any regional settings.
            writer.WriteValue(targetGaldarixSettings.BIMetageneralSettings.ViewExpansion);
            writer.WriteEndAttribute();
            writer.WriteStartAttribute("Lock3dView");
            // WriteValue(bool) writes true or false here, while every flag element below stores 1
            // or 0 in IsChecked.
            writer.WriteValue(targetGaldarixSettings.BIMetageneralSettings.Lock3dView);
            writer.WriteEndAttribute();
            writer.WriteStartAttribute("SubCategoriesToHide");
            writer.WriteValue(targetGaldarixSettings.BIMetageneralSettings.SubCategoriesToHide);
            writer.WriteEndAttribute();
            writer.WriteEndElement();

            writer.WriteStartElement("ExportImages");
            writer.WriteStartAttribute("IsChecked");
            // Flags use the int overload of WriteValue, 1 for set and 0 for clear; each element
            // below repeats this with its own IsChecked attribute.
            writer.WriteValue(targetGaldarixSettings.BIMetageneralSettings.ExportImages ? 1 : 0);
            writer.WriteEndAttribute();
            writer.WriteEndElement();

            writer.WriteStartElement("GradientBackground");
            writer.WriteStartAttribute("IsChecked");
            writer.WriteValue(targetGaldarixSettings.BIMetageneralSettings.GradientBackground ? 1 : 0);
            writer.WriteEndAttribute();
            writer.WriteEndElement();

            writer.WriteStartElement("SmoothLines");
            writer.WriteStartAttribute("IsChecked");
            writer.WriteValue(targetGaldarixSettings.BIMetageneralSettings.SmoothEdges ? 1 : 0);
            writer.WriteEndAttribute();
            writer.WriteEndElement();

            writer.WriteStartElement("HideCalculationPoint");
            writer.WriteStartAttribute("IsChecked");
            writer.WriteValue(targetGaldarixSettings.BIMetageneralSettings.HideCalculationPoint ? 1 : 0);
            writer.WriteEndAttribute();
            writer.WriteEndElement();

            writer.WriteStartElement("ProjectVisibility");
            writer.WriteStartAttribute("IsChecked");
            writer.WriteValue(targetGaldarixSettings.BIMetageneralSettings.ProjectVisibily ? 1 : 0);
            writer.WriteEndAttribute();
            writer.WriteEndElement();

            writer.WriteStartElement("AutoSave");
            writer.WriteStartAttribute("IsChecked");
            writer.WriteValue(targetGaldarixSettings.BIMetageneralSettings.AutoSave ? 1 : 0);
            writer.WriteEndAttribute();
            writer.WriteEndElement();

            writer.WriteStartElement("HideDimensions");
            writer.WriteStartAttribute("IsChecked");
            // HideDimensions and the three reference elements after it are the flags the loader
            // reads with true as its third argument; the rest use false.
            writer.WriteValue(targetGaldarixSettings.BIMetageneralSettings.HideDimensions ? 1 : 0);
            writer.WriteEndAttribute();
            writer.WriteEndElement();

            writer.WriteStartElement("HideRefPlanes");
            writer.WriteStartAttribute("IsChecked");
            writer.WriteValue(targetGaldarixSettings.BIMetageneralSettings.HideRefPlanes ? 1 : 0);
            writer.WriteEndAttribute();
            writer.WriteEndElement();

            writer.WriteStartElement("HideRefLines");
            writer.WriteStartAttribute("IsChecked");
            writer.WriteValue(targetGaldarixSettings.BIMetageneralSettings.HideRefLines ? 1 : 0);
            writer.WriteEndAttribute();
            writer.WriteEndElement();

            writer.WriteStartElement("HideRefPoints");
            writer.WriteStartAttribute("IsChecked");
            writer.WriteValue(targetGaldarixSettings.BIMetageneralSettings.HideRefPoints ? 1 : 0);
            writer.WriteEndAttribute();
            writer.WriteEndElement();

            writer.WriteStartElement("HideFlipControls");
            writer.WriteStartAttribute("IsChecked");
            writer.WriteValue(targetGaldarixSettings.BIMetageneralSettings.HideFlipControls ? 1 : 0);
            writer.WriteEndAttribute();
            writer.WriteEndElement();

            writer.WriteStartElement("HideTextNotes");
            writer.WriteStartAttribute("IsChecked");
            writer.WriteValue(targetGaldarixSettings.BIMetageneralSettings.HideTextNotes ? 1 : 0);
            writer.WriteEndAttribute();
            writer.WriteEndElement();

            writer.WriteStartElement("HideInvisibleLines");
            writer.WriteStartAttribute("IsChecked");
            writer.WriteValue(targetGaldarixSettings.BIMetageneralSettings.HideInvisibleLines ? 1 : 0);
            writer.WriteEndAttribute();
            writer.WriteEndElement();

            writer.WriteStartElement("HideImportedElements");
            writer.WriteStartAttribute("IsChecked");
            writer.WriteValue(targetGaldarixSettings.BIMetageneralSettings.HideImportedElements ? 1 : 0);
            writer.WriteEndAttribute();
            writer.WriteEndElement();

            writer.WriteStartElement("HideHosts");
            writer.WriteStartAttribute("IsChecked");
            writer.WriteValue(targetGaldarixSettings.BIMetageneralSettings.HideHostElements ? 1 : 0);
            writer.WriteEndAttribute();
            writer.WriteEndElement();

            writer.WriteStartElement("HideConnector");
            writer.WriteStartAttribute("IsChecked");
            writer.WriteValue(targetGaldarixSettings.BIMetageneralSettings.HideConnectors ? 1 : 0);
            writer.WriteEndAttribute();
            writer.WriteEndElement();

            writer.WriteStartElement("HideVoidElements");
            writer.WriteStartAttribute("IsChecked");
            writer.WriteValue(targetGaldarixSettings.BIMetageneralSettings.HideVoidElemens ? 1 : 0);
            writer.WriteEndAttribute();
            writer.WriteEndElement();

            writer.WriteStartElement("HideLightSources");
            writer.WriteStartAttribute("IsChecked");
            writer.WriteValue(targetGaldarixSettings.BIMetageneralSettings.HideLightSources ? 1 : 0);
            writer.WriteEndAttribute();
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the default3d node.
        /// </summary>
        /// <param name="writer">The writer.</param>
        private static void WriteDefault3dNode(GaldaRixSettings targetGaldarixSettings, XmlWriter writer)
        {
            // Element names and the Selected attribute here match what Configure3DViewSettings
            // reads for the default node.
            writer.WriteStartElement("Default");

            writer.WriteStartElement("View");
            writer.WriteStartAttribute("Selected");
            // The default 3D node writes stored numeric codes, which the loader maps back through
            // GetGaldarixViewType, GetDisplayStyle and GetDetailLevel.
            writer.WriteValue(targetGaldarixSettings.GaldaRix3DViewSettings.GaldaRixViewTypeHashCode);
            writer.WriteEndAttribute();
            writer.WriteEndElement();

            writer.WriteStartElement("DisplayStyle");
            writer.WriteStartAttribute("Selected");
            writer.WriteValue(targetGaldarixSettings.GaldaRix3DViewSettings.GaldaRixDisplayStyleHashCode);
            writer.WriteEndAttribute();
            writer.WriteEndElement();

            writer.WriteStartElement("DetailLevel");
            writer.WriteStartAttribute("Selected");
            writer.WriteValue(targetGaldarixSettings.GaldaRix3DViewSettings.GaldaRixDetailLevelHashCode);
            writer.WriteEndAttribute();
            writer.WriteEndElement();

            writer.WriteStartElement("Scale");
            writer.WriteStartAttribute("Selected");
            // Always written, so the loader's fallback to 6 comes into play only for files with a
            // blank Scale.
            writer.WriteValue(targetGaldarixSettings.GaldaRix3DViewSettings.GaldaRixScaleHashCode);
            writer.WriteEndAttribute();
            writer.WriteEndElement();

            // The four background values are written unconditionally; Configure3DBackground
            // applies each only when its attribute is non-blank, so a saved file always supplies
            // all four.
            writer.WriteStartElement("Background3D");
            writer.WriteStartAttribute("Selected");
            writer.WriteValue(targetGaldarixSettings.GaldaRix3DViewSettings.Background3D);
            writer.WriteEndAttribute();
            writer.WriteEndElement();

            writer.WriteStartElement("SkyColorValue");
            writer.WriteStartAttribute("Selected");
            writer.WriteValue(targetGaldarixSettings.GaldaRix3DViewSettings.SkyColorValue);
            writer.WriteEndAttribute();
            writer.WriteEndElement();

            writer.WriteStartElement("HorizonColorValue");
            writer.WriteStartAttribute("Selected");
            writer.WriteValue(targetGaldarixSettings.GaldaRix3DViewSettings.HorizonColorValue);
            writer.WriteEndAttribute();
            writer.WriteEndElement();

            writer.WriteStartElement("GroundColorValue");
            writer.WriteStartAttribute("Selected");
            writer.WriteValue(targetGaldarixSettings.GaldaRix3DViewSettings.GroundColorValue);
            writer.WriteEndAttribute();
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the default2d node.
        /// </summary>
        /// <param name="writer">The writer.</param>
        private static void WriteDefault2dNode(GaldaRixSettings targetGaldarixSettings, XmlWriter writer)
        {
            // Only DisplayStyle, DetailLevel and Scale are written, the three values
            // Configure2DViewSettings reads.
            writer.WriteStartElement("Default");

            writer.WriteStartElement("DisplayStyle");
            writer.WriteStartAttribute("Selected");
            writer.WriteValue(targetGaldarixSettings.GaldaRix2DViewSettings.GaldaRixDisplayStyleHashCode);
            writer.WriteEndAttribute();
            writer.WriteEndElement();

            writer.WriteStartElement("DetailLevel");
            writer.WriteStartAttribute("Selected");
            writer.WriteValue(targetGaldarixSettings.GaldaRix2DViewSettings.GaldaRixDetailLevelHashCode);
            writer.WriteEndAttribute();
            writer.WriteEndElement();

            writer.WriteStartElement("Scale");
            writer.WriteStartAttribute("Selected");
            writer.WriteValue(targetGaldarixSettings.GaldaRix2DViewSettings.GaldaRixScaleHashCode);
            writer.WriteEndAttribute();
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the category3d nodes.
        /// </summary>
        /// <param name="writer">The writer.</param>
        private static void Write3dCustomNodes(GaldaRixSettings targetGaldarixSettings, XmlWriter writer)
        {
            // One Custom element per override in list order, the same order the loader appends
            // them back; an empty list leaves ThreeD holding only Default.
            foreach (GaldaRixOverrideSettings customItem in targetGaldarixSettings.GaldaRix3DoverrideSettingsList)
            {
                writer.WriteStartElement("Custom");

                // Applied Categories
                string categoryIds = string.Empty;
                // Builds a comma-and-space list: ids 3 and 7 give "3, 7", one id gives "3", none
                // gives an empty List. The loader splits on the comma and int.TryParse ignores the
                // leading space; ids outside int range are dropped on load.
                foreach (long categoryElementId in customItem.AppliedCategoriesIds)
                {
                    // The separator is added only after something has been appended, so the first
                    // id has none before it.
                    if (!string.IsNullOrWhiteSpace(categoryIds)) { categoryIds += ", "; }
                    categoryIds += categoryElementId.ToString();
                }
                writer.WriteStartElement("Categories");
                writer.WriteStartAttribute("List");
                writer.WriteValue(categoryIds);
                writer.WriteEndAttribute();
                writer.WriteEndElement();


                writer.WriteStartElement("View");
                writer.WriteStartAttribute("Selected");
                // Raw numeric codes as in the default 3D node, so the loader maps them through the
                // same three mappers.
                writer.WriteValue(customItem.GaldaRixViewTypeHashCode);
                writer.WriteEndAttribute();
                writer.WriteEndElement();

                writer.WriteStartElement("DisplayStyle");
                writer.WriteStartAttribute("Selected");
                writer.WriteValue(customItem.GaldaRixDisplayStyleHashCode);
                writer.WriteEndAttribute();
                writer.WriteEndElement();

                writer.WriteStartElement("DetailLevel");
                writer.WriteStartAttribute("Selected");
                writer.WriteValue(customItem.GaldaRixDetailLevelHashCode);
                writer.WriteEndAttribute();
                writer.WriteEndElement();

                writer.WriteStartElement("Scale");
                writer.WriteStartAttribute("Selected");
                // The loader stores this raw code back into GaldaRixScaleHashCode without a cast,
                // unlike the default node's scale.
                writer.WriteValue(customItem.GaldaRixScaleHashCode);
                writer.WriteEndAttribute();
                writer.WriteEndElement();

                // Background color
                writer.WriteStartElement("Background3D");
                // Same unconditional pattern as the default 3D node, feeding Configure3DBackground
                // on load.
                writer.WriteStartAttribute("Selected");
                writer.WriteValue(customItem.Background3D);
                writer.WriteEndAttribute();
                writer.WriteEndElement();

                writer.WriteStartElement("SkyColorValue");
                writer.WriteStartAttribute("Selected");
                writer.WriteValue(customItem.SkyColorValue);
                writer.WriteEndAttribute();
                writer.WriteEndElement();

                writer.WriteStartElement("HorizonColorValue");
                writer.WriteStartAttribute("Selected");
                writer.WriteValue(customItem.HorizonColorValue);
                writer.WriteEndAttribute();
                writer.WriteEndElement();

                writer.WriteStartElement("GroundColorValue");
                writer.WriteStartAttribute("Selected");
                writer.WriteValue(customItem.GroundColorValue);
                writer.WriteEndAttribute();
                writer.WriteEndElement();

                writer.WriteEndElement();
            }

        }
    }
}
