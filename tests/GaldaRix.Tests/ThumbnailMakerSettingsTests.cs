/*
 * Checks that thumbnail settings survive saving to and loading from XML. Two shared helpers drive
 * the checks: one builds settings with values set across the 3D view, 2D view, a 3D override and
 * the general settings, and the other compares them field by field. FamilySettingsStorageTests
 * also uses both helpers. Loading drops category entries that are unknown or not numbers, and
 * clamps the view expansion. A first load with no files creates the config file and a default
 * settings file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using GaldaRix.Settings;
using Xunit;

namespace GaldaRix.Tests
{
    public class ThumbnailMakerSettingsTests
    {
        internal static GaldaRixSettings CustomSettings()
        {
            var settings = new GaldaRixSettings();
            var threeD = settings.GaldaRix3DViewSettings;
            threeD.GaldarixViewType = GaldaRixViewType.BottomBackLeft;
            threeD.DisplayStyle = DisplayStyle.Wireframe;
            threeD.DetailLevel = ViewDetailLevel.Medium;
            threeD.GaldaRixScale = GaldaRixScale.MetricFifty;
            threeD.Background3D = 2;
            threeD.SkyColorValue = 255;
            settings.GaldaRix2DViewSettings.DisplayStyle = DisplayStyle.HLR;
            settings.GaldaRix2DViewSettings.DetailLevel = ViewDetailLevel.Coarse;
            settings.GaldaRix2DViewSettings.GaldaRixScale = GaldaRixScale.Four;
            // One override covers doors and windows. The clamping test later turns the windows
            // entry into unknown values.
            settings.GaldaRix3DoverrideSettingsList.Add(new GaldaRixOverrideSettings
            {
                AppliedCategories = new List<BuiltInCategory> { BuiltInCategory.OST_Doors, BuiltInCategory.OST_Windows },
                GaldarixViewType = GaldaRixViewType.FrontElevation,
                DisplayStyle = DisplayStyle.ShadingWithEdges,
                GaldaRixScale = GaldaRixScale.MetricOneHundred,
            });
            var general = settings.BIMetageneralSettings;
            general.CustomViewName = "Thumbnail";
            general.ViewExpansion = 150;
            general.Lock3dView = true;
            general.SubCategoriesToHide = "Hidden Lines";
            general.HideDimensions = false;
            general.ExportImages = true;
            return settings;
        }

        /// <summary>
        /// Fields shared by the 3D and 2D view settings are compared in one loop, then those only
        /// the 3D settings carry. After that come the overrides and finally the general settings.
        /// </summary>
        internal static void AssertSameSettings(GaldaRixSettings expected, GaldaRixSettings actual)
        {
            foreach (var (e, a) in new[] { (expected.GaldaRix3DViewSettings, actual.GaldaRix3DViewSettings), (expected.GaldaRix2DViewSettings, actual.GaldaRix2DViewSettings) })
            {
                Assert.Equal(e.DisplayStyle, a.DisplayStyle);
                Assert.Equal(e.DetailLevel, a.DetailLevel);
                Assert.Equal(e.GaldaRixScale, a.GaldaRixScale);
            }
            Assert.Equal(expected.GaldaRix3DViewSettings.GaldarixViewType, actual.GaldaRix3DViewSettings.GaldarixViewType);
            Assert.Equal(expected.GaldaRix3DViewSettings.Background3D, actual.GaldaRix3DViewSettings.Background3D);
            Assert.Equal(expected.GaldaRix3DViewSettings.SkyColorValue, actual.GaldaRix3DViewSettings.SkyColorValue);
            // The count is checked before the pairing below because Zip stops at the shorter list,
            // and a missing or extra override would otherwise pass.
            Assert.Equal(expected.GaldaRix3DoverrideSettingsList.Count, actual.GaldaRix3DoverrideSettingsList.Count);
            foreach (var (e, a) in expected.GaldaRix3DoverrideSettingsList.Zip(actual.GaldaRix3DoverrideSettingsList, (e, a) => (e, a)))
            {
                // xUnit compares the two category lists element by element, so their order counts.
                Assert.Equal(e.AppliedCategories, a.AppliedCategories);
                Assert.Equal(e.GaldarixViewType, a.GaldarixViewType);
                Assert.Equal(e.DisplayStyle, a.DisplayStyle);
                Assert.Equal(e.GaldaRixScale, a.GaldaRixScale);
            }
            var eg = expected.BIMetageneralSettings;
            var ag = actual.BIMetageneralSettings;
            Assert.Equal(eg.CustomViewName, ag.CustomViewName);
            Assert.Equal(eg.ViewExpansion, ag.ViewExpansion);
            Assert.Equal(eg.Lock3dView, ag.Lock3dView);
            Assert.Equal(eg.SubCategoriesToHide, ag.SubCategoriesToHide);
            Assert.Equal(eg.HideDimensions, ag.HideDimensions);
            Assert.Equal(eg.ExportImages, ag.ExportImages);
        }

        [Fact]
        public void SavedSettingsFileReadsBackTheSameSettings()
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
            var settings = CustomSettings();

            XMLSaveManager.SaveXmlSettings(settings, path);
            var loader = new XMLLoadManager();
            loader.InitializeSettings(path);

            AssertSameSettings(settings, loader.GaldaRixSettings);
            File.Delete(path);
        }

        [Fact]
        public void UnknownCategoriesAreDroppedAndTheExpansionIsClampedOnLoad()
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
            XMLSaveManager.SaveXmlSettings(CustomSettings(), path);
            // The saved text is edited so the windows category number becomes an unknown number
            // and a non-number, and the view expansion of 150 becomes 500.
            var xml = File.ReadAllText(path)
                .Replace($"{(int)BuiltInCategory.OST_Windows}", "12345, abc")
                .Replace("Expansion=\"150\"", "Expansion=\"500\"");
            File.WriteAllText(path, xml);

            var loader = new XMLLoadManager();
            loader.InitializeSettings(path);

            // Of the three category entries only doors survives, and the expansion of 500 comes
            // back as 200.
            Assert.Equal(BuiltInCategory.OST_Doors, Assert.Single(loader.GaldaRixSettings.GaldaRix3DoverrideSettingsList[0].AppliedCategories));
            Assert.Equal(200, loader.GaldaRixSettings.BIMetageneralSettings.ViewExpansion);
            File.Delete(path);
        }

        [Fact]
        public void FirstLoadCreatesTheConfigAndTheDefaultSettingsFile()
        {
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // The loader's folder and file paths are static fields. They are saved here, pointed
            // at a fresh temporary folder, and restored in finally so later tests get the original
            // paths even when an assertion fails.
            var (oldFolder, oldConfig, oldXml) = (XMLLoadManager.galdarixFolder, XMLLoadManager.galdarixConfigFile, XMLLoadManager.galdarixXMLFile);
            XMLLoadManager.galdarixFolder = folder;
            XMLLoadManager.galdarixConfigFile = Path.Combine(folder, "GaldaRix.config");
            XMLLoadManager.galdarixXMLFile = Path.Combine(folder, "GaldaRixSettings.xml");
            try
            {
                // The folder does not exist yet, so this runs as a first load.
                var loaded = XMLLoadManager.LoadLocalSettings();

                // The first line of the config file holds the path of the settings XML file.
                Assert.Equal(XMLLoadManager.galdarixXMLFile, File.ReadAllLines(XMLLoadManager.galdarixConfigFile)[0]);
                Assert.True(File.Exists(XMLLoadManager.galdarixXMLFile));
                // The settings loaded on a first load match a new GaldaRixSettings in every field
                // AssertSameSettings checks.
                AssertSameSettings(new GaldaRixSettings(), loaded);
            }
            finally
            {
                (XMLLoadManager.galdarixFolder, XMLLoadManager.galdarixConfigFile, XMLLoadManager.galdarixXMLFile) = (oldFolder, oldConfig, oldXml);
                Directory.Delete(folder, true);
            }
        }
    }
}
