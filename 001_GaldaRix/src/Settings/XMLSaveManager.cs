using GaldaRix.FamilyBrowser.Model;

namespace GaldaRix.Settings
{
    /// <summary>
    /// Writes GaldaRixSettings as XML under a single GaldaRix root: a ThreeD section (one Default
    /// plus any number of Custom nodes), a TwoD section (Default only) and a Settings section.
    /// Element and attribute names form the file format, so a reader of this file depends on them
    /// staying as written.
    /// </summary>
    internal class XMLSaveManager
    {
        /// <summary>
        /// Save to custom XML file
        /// </summary>
        public static void SaveXmlSettings(GaldaRixSettings targetGaldarixSettings, string targetXmlFile)
        {
            // The file at this path is created or overwritten; an invalid or unwritable path
            // throws out of XmlWriter.Create before anything is written.
            string path = targetXmlFile;

            System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
            // No XML declaration is emitted, so the file starts directly with the GaldaRix element.
            settings.OmitXmlDeclaration = true;
            settings.Indent = true;
            // Entitize turns line breaks inside values into character references, so a multi-line
            // view name survives a round trip instead of being normalized by the reader.
            settings.NewLineHandling = System.Xml.NewLineHandling.Entitize;

            using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(path, settings))
            {
                writer.WriteStartElement("GaldaRix");
                // Inside ThreeD the Default node is written first and Custom nodes follow in list
                // order; a reader that takes the first child as the default relies on this order.
                writer.WriteStartElement("ThreeD");

                //Save 3D default values
                WriteDefault3dNode(targetGaldarixSettings, writer);

                //Save 3D custom values
                Write3dCustomNodes(targetGaldarixSettings, writer);
                // Closes ThreeD. Every WriteStartElement here must be matched, or the root ends up
                // nested wrongly rather than failing.
                writer.WriteEndElement();

                writer.WriteStartElement("TwoD");
                //Save 2D default values
                WriteDefault2dNode(targetGaldarixSettings, writer);
                writer.WriteEndElement();

                //save general settings
                WriteGeneralSettings(targetGaldarixSettings, writer);

                // Closes the GaldaRix root; Settings is its last child after TwoD.
                writer.WriteEndElement();
                // Disposing the writer would also flush; the explicit call makes the buffered
                // content reach the file before the using block ends.
                writer.Flush();
            }
        }

        /// <summary>
        /// Writes the Settings element: one View element with four attributes, then one element per
        /// checkbox option with an IsChecked attribute.
        /// </summary>
        private static void WriteGeneralSettings(GaldaRixSettings targetGaldarixSettings, System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement("Settings");
            writer.WriteStartElement("View");
            writer.WriteStartAttribute("Name");
            // WriteValue on an attribute converts the value with XML conventions, so a bool
            // becomes "true"/"false" here, unlike the 1/0 used for the checkbox elements below.
            writer.WriteValue(targetGaldarixSettings.BIMetageneralSettings.CustomViewName);
            writer.WriteEndAttribute();
            writer.WriteStartAttribute("Expansion");
            writer.WriteValue(targetGaldarixSettings.BIMetageneralSettings.ViewExpansion);
            writer.WriteEndAttribute();
            writer.WriteStartAttribute("Lock3dView");
            writer.WriteValue(targetGaldarixSettings.BIMetageneralSettings.Lock3dView);
            writer.WriteEndAttribute();
            // SubCategoriesToHide is written as a single attribute value; how it encodes several
            // subcategories is set by its own type, not here.
            writer.WriteStartAttribute("SubCategoriesToHide");
            writer.WriteValue(targetGaldarixSettings.BIMetageneralSettings.SubCategoriesToHide);
            writer.WriteEndAttribute();
            writer.WriteEndElement();

            //Export
            writer.WriteStartElement("ExportImages");
            writer.WriteStartAttribute("IsChecked");
            // Checkbox options are stored as 1 or 0 rather than true/false; a reader has to accept
            // this integer form.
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
            // The element name SmoothLines stores the SmoothEdges property; the name differs from
            // the property and is kept for the file format.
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
            // The element name HideHosts stores HideHostElements.
            writer.WriteValue(targetGaldarixSettings.BIMetageneralSettings.HideHostElements ? 1 : 0);
            writer.WriteEndAttribute();
            writer.WriteEndElement();

            writer.WriteStartElement("HideConnector");
            writer.WriteStartAttribute("IsChecked");
            // The element name HideConnector stores HideConnectors.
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

            // Closes Settings.
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the 3D default node. Each value sits in a Selected attribute on its own element,
        /// the same shape used for each Custom node.
        /// </summary>
        private static void WriteDefault3dNode(GaldaRixSettings targetGaldarixSettings, System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement("Default");

            writer.WriteStartElement("View");
            writer.WriteStartAttribute("Selected");
            // Stored values are the hash codes held in the settings, not names; they only resolve
            // back to a selection when read against the same set of options.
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
            writer.WriteValue(targetGaldarixSettings.GaldaRix3DViewSettings.GaldaRixScaleHashCode);
            writer.WriteEndAttribute();
            writer.WriteEndElement();

            // Background3D and the three colour values are written only for 3D; the 2D default has
            // no background entries.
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
        /// The 2D default has no View element because only one view kind applies to 2D; it holds
        /// display style, detail level and scale only.
        /// </summary>
        private static void WriteDefault2dNode(GaldaRixSettings targetGaldarixSettings, System.Xml.XmlWriter writer)
        {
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
        /// Writes one Custom element per override in list order. An empty list writes no Custom
        /// elements at all.
        /// </summary>
        private static void Write3dCustomNodes(GaldaRixSettings targetGaldarixSettings, System.Xml.XmlWriter writer)
        {
            foreach (GaldaRix.Settings.GaldaRixOverrideSettings customSetting in targetGaldarixSettings.GaldaRix3DoverrideSettingsList)
            {
                writer.WriteStartElement("Custom");

                // Category ids are joined as "id1, id2, ...", e.g. ids 12 and 345 give "12, 345".
                // With no ids the List attribute is an empty string.
                string catIdList = string.Empty;
                foreach (long id in customSetting.AppliedCategoriesIds)
                {
                    // A separator is added only once catIdList already holds an id, so the string
                    // never starts with ", ".
                    if (!string.IsNullOrWhiteSpace(catIdList))
                    {
                        catIdList += ", ";
                    }
                    catIdList += id.ToString();
                }
                writer.WriteStartElement("Categories");
                writer.WriteStartAttribute("List");
                writer.WriteValue(catIdList);
                writer.WriteEndAttribute();
                writer.WriteEndElement();

                writer.WriteStartElement("View");
                writer.WriteStartAttribute("Selected");
                writer.WriteValue(customSetting.GaldaRixViewTypeHashCode);
                writer.WriteEndAttribute();
                writer.WriteEndElement();

                writer.WriteStartElement("DisplayStyle");
                writer.WriteStartAttribute("Selected");
                writer.WriteValue(customSetting.GaldaRixDisplayStyleHashCode);
                writer.WriteEndAttribute();
                writer.WriteEndElement();

                writer.WriteStartElement("DetailLevel");
                writer.WriteStartAttribute("Selected");
                writer.WriteValue(customSetting.GaldaRixDetailLevelHashCode);
                writer.WriteEndAttribute();
                writer.WriteEndElement();

                writer.WriteStartElement("Scale");
                writer.WriteStartAttribute("Selected");
                writer.WriteValue(customSetting.GaldaRixScaleHashCode);
                writer.WriteEndAttribute();
                writer.WriteEndElement();

                writer.WriteStartElement("Background3D");
                writer.WriteStartAttribute("Selected");
                writer.WriteValue(customSetting.Background3D);
                writer.WriteEndAttribute();
                writer.WriteEndElement();

                writer.WriteStartElement("SkyColorValue");
                writer.WriteStartAttribute("Selected");
                writer.WriteValue(customSetting.SkyColorValue);
                writer.WriteEndAttribute();
                writer.WriteEndElement();

                writer.WriteStartElement("HorizonColorValue");
                writer.WriteStartAttribute("Selected");
                writer.WriteValue(customSetting.HorizonColorValue);
                writer.WriteEndAttribute();
                writer.WriteEndElement();

                writer.WriteStartElement("GroundColorValue");
                writer.WriteStartAttribute("Selected");
                writer.WriteValue(customSetting.GroundColorValue);
                writer.WriteEndAttribute();
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
        }
    }
}
