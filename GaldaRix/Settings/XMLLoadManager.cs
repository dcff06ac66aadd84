/*
 * Reads add-in settings from XML into a GaldaRixSettings object and decides which file to read.
 * LoadLocalSettings creates the AppData\GaldaRix folder, a one-line GaldaRix.config and a default
 * XML when the config is missing, then loads the path stored in that line. LoadCloudSettings reads
 * GaldaRixSettings.xml by its bare name, copies the result over the local file and falls back to
 * LoadLocalSettings. Each load builds a fresh XMLLoadManager, whose InitializeSettings parses into
 * currentDocument and then walks the GaldaRix root through the 3D, general and 2D readers, whose
 * names must match those XMLSaveManager writes.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using System.Xml;

namespace GaldaRix.Settings
{
    internal class XMLLoadManager
    {

        /// <summary>
        /// Bare file name with no folder: LoadCloudSettings passes it straight to XmlDocument.Load,
        /// while the local path below appends it to galdarixFolder.
        /// </summary>
        public static string settingsFileName = "GaldaRixSettings.xml";
        public static string galdarixFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\GaldaRix";
        /// <summary>
        /// Holds one meaningful line, the full path of the XML file to load; LoadLocalSettings
        /// writes it when missing, DownloadCloudSettingFile rewrites it, and only the first line is
        /// ever read.
        /// </summary>
        public static string galdarixConfigFile = galdarixFolder + "\\GaldaRix.config";//this path will be fixed in all PCs, and this file would contain all parameters
        /// <summary>
        /// Static and mutable: LoadLocalSettings replaces it with the config's first line, and
        /// LoadCloudSettings saves to whatever value it holds at that moment.
        /// </summary>
        public static string galdarixXMLFile = galdarixFolder + "\\" + settingsFileName;//This file could be change for Admins

        /// <summary>
        /// Set by an InitializeSettings overload and read by InitializeXmlSettings, so an overload
        /// must run first.
        /// </summary>
        private XmlDocument currentDocument;
        public GaldaRixSettings GaldaRixSettings { get; set; }

        /// <summary>
        /// Each instance fills its own GaldaRixSettings, so the static loaders create one manager
        /// per read and share no parsed state between reads.
        /// </summary>
        public XMLLoadManager()
        {
            GaldaRixSettings = new GaldaRixSettings();
        }

        /// <summary>
        /// Load file settings from local(AppData)
        /// </summary>
        public static GaldaRixSettings LoadLocalSettings()
        {
            GaldaRixSettings result = new();
            // Any exception from file access or parsing is swallowed, and result stays the fresh
            // object above because it is replaced only after InitializeSettings returns.
            try
            {
                // Set correct path to settings file folder, create directory/xml if not existing
                if (!File.Exists(galdarixConfigFile))
                {
                    if (!Directory.Exists(galdarixFolder))
                    {
                        Directory.CreateDirectory(galdarixFolder);
                    }
                    if (!File.Exists(galdarixConfigFile))
                    {
                        using (StreamWriter sw = new StreamWriter(galdarixConfigFile, false))
                        {
                            sw.WriteLine(galdarixXMLFile);
                        }
                    }
                    // A default XML is written only if none exists, so an existing file at the
                    // default path survives a recreated config.
                    if (!File.Exists(galdarixXMLFile))
                    {
                        // Saving new XML file
                        XMLSaveManager.SaveXmlSettings(new GaldaRixSettings(), galdarixXMLFile);
                    }
                }

                // Read on every call, so a path written into the config takes effect on the next
                // load; an empty config makes ReadLine return null, and the load below then throws
                // into the catch.
                using (StreamReader reader = new StreamReader(galdarixConfigFile))
                {
                    galdarixXMLFile = reader.ReadLine();
                }

                // Rest of data
                XMLLoadManager xmlLoadManager = new();
                xmlLoadManager.InitializeSettings(galdarixXMLFile);
                // Values the XML file lacks keep whatever the new GaldaRixSettings instance starts
                // with.
                result = xmlLoadManager.GaldaRixSettings;
            }
            catch { }
            return result;
        }

        /// <summary>
        /// Load shared settings file, falling back to local settings
        /// </summary>
        public static GaldaRixSettings LoadCloudSettings()
        {
            GaldaRixSettings result = new();
            // A relative name, so XmlDocument.Load resolves it against the process's current
            // directory, not the AppData folder.
            string cloudPath = settingsFileName;
            try
            {
                // Rest of data
                XMLLoadManager xmlLoadManager = new();
                // Throws on a missing or malformed file, sending control to the catch before
                // result or the local file is touched.
                xmlLoadManager.InitializeSettings(cloudPath);

                result = xmlLoadManager.GaldaRixSettings;
                // XMLSaveManager does not write this flag, so it is not carried into the local
                // copy.
                result.IsCloudFile = true;

                // Refresh data
                // Runs only after a successful load, so the local copy is replaced only by
                // settings that parsed.
                XMLSaveManager.SaveXmlSettings(result, galdarixXMLFile);
            }
            catch (Exception e)
            {
                // Only a WebException with ProtocolError status, a complete server response
                // reporting an error, earns one identical retry; every other exception, including
                // one from the save above, goes straight to the local fallback.
                if (e is WebException && ((WebException)e).Status == WebExceptionStatus.ProtocolError)
                {
                    // Rest of data
                    try
                    {
                        XMLLoadManager xmlLoadManager = new();
                        xmlLoadManager.InitializeSettings(cloudPath);

                        result = xmlLoadManager.GaldaRixSettings;
                        result.IsCloudFile = true;

                        // Refresh data: as above, the local copy is replaced only by settings
                        // that loaded, so a failed retry leaves it for the local fallback below.
                        XMLSaveManager.SaveXmlSettings(result, galdarixXMLFile);
                        return result;
                    }
                    catch (Exception) { }
                }
                return LoadLocalSettings();
            }
            return result;
        }

        /// <summary>
        /// Refreshes the local copy and points the config back at the default XML path.
        /// LoadCloudSettings runs first and may already save; after its local fallback, the
        /// settings read from the configured path are written again to the default path.
        /// </summary>
        public static void DownloadCloudSettingFile()
        {
            GaldaRixSettings cloudSettings = LoadCloudSettings();
            // These locals shadow the static fields and rebuild the default paths, so a config
            // pointing elsewhere is reset; the static galdarixXMLFile changes only when
            // LoadLocalSettings next reads the config.
            string galdarixFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\GaldaRix";
            string galdarixConfigFile = galdarixFolder + "\\GaldaRix.config";
            string galdarixXMLFile = galdarixFolder + "\\GaldaRixSettings.xml";
            try
            {
                if (!Directory.Exists(galdarixFolder))
                {
                    Directory.CreateDirectory(galdarixFolder);
                }

                using (StreamWriter sw = new StreamWriter(galdarixConfigFile, false))
                {
                    sw.WriteLine(galdarixXMLFile);
                }

                // XMLSaveManager writes every field, so nothing from the previous file survives
                // the overwrite.
                XMLSaveManager.SaveXmlSettings(cloudSettings, galdarixXMLFile);
            }
            catch { }
        }

        /// <summary>
        /// Read from default XML file
        /// </summary>
        public void InitializeSettings()
        {
            // reading raw data from XML file
            using (MemoryStream xmlToStreamFromString = GenerateStreamFromString("Resources.Settings"))
            {
                // The stream is disposed when the using block ends; only the parsed
                // currentDocument is kept.
                currentDocument = new XmlDocument();
                currentDocument.Load(xmlToStreamFromString);
            }

            InitializeXmlSettings();
        }

        /// <summary>
        /// Read from target file
        /// </summary>
        public void InitializeSettings(string targetFileName)
        {
            // A new document replaces the old one, but GaldaRixSettings is not reset, so a second
            // call on one manager appends its custom 3D entries again.
            currentDocument = new XmlDocument();
            // Load throws for a missing file or malformed XML and InitializeXmlSettings never
            // runs; the static loaders rely on that exception to pick a fallback.
            currentDocument.Load(targetFileName);

            InitializeXmlSettings();
        }

        /// <summary>
        /// Read XML File
        /// </summary>
        private void InitializeXmlSettings()
        {
            // These guards return quietly, so a document without a GaldaRix root loads as defaults
            // rather than failing.
            if (currentDocument == null) { return; }
            if (!currentDocument.HasChildNodes) { return; }

            XmlNode galdarixRoot = currentDocument.LookUpNode("GaldaRix");
            if (galdarixRoot == null) { return; }

            // Read DEFAULT nodes
            this.Configure3DViewSettings(galdarixRoot);
            this.ConfigureSettings(galdarixRoot);
            this.Configure2DViewSettings(galdarixRoot);
        }

        /// <summary>
        /// Read Xml for 3D View Default settings
        /// </summary>
        private void Configure3DViewSettings(XmlNode rootNode)
        {
            // Without a ThreeD node, both the default 3D settings and the custom override list are
            // left untouched.
            XmlNode threedNode = rootNode.LookUpNode("ThreeD");

            if (threedNode != null)
            {
                XmlNode default3dNode = threedNode.LookUpNode("Default");

                if (default3dNode != null)
                {
                    // View, DisplayStyle and DetailLevel have no presence check; whatever integer
                    // comes back goes through a mapper that falls back to a default for
                    // unrecognised numbers.
                    int targetGaldarixViewInt = default3dNode.GetValueFromChildNodeAsInt("View", "Selected");
                    this.GaldaRixSettings.GaldaRix3DViewSettings.GaldarixViewType = this.GetGaldarixViewType(targetGaldarixViewInt);

                    int targetDisplayStyleInt = default3dNode.GetValueFromChildNodeAsInt("DisplayStyle", "Selected");
                    this.GaldaRixSettings.GaldaRix3DViewSettings.DisplayStyle = this.GetDisplayStyle(targetDisplayStyleInt);

                    int targetDetailLevelInt = default3dNode.GetValueFromChildNodeAsInt("DetailLevel", "Selected");
                    this.GaldaRixSettings.GaldaRix3DViewSettings.DetailLevel = this.GetDetailLevel(targetDetailLevelInt);

                    // Scale alone gets a fallback before parsing: a blank Selected keeps 6,
                    // otherwise the stored number is used, so Selected="3" gives 3.
                    int targetScaleInt = 6; // default scale value
                    if (!string.IsNullOrWhiteSpace(default3dNode.GetValueFromChildNode("Scale", "Selected")))
                    {
                        targetScaleInt = default3dNode.GetValueFromChildNodeAsInt("Scale", "Selected");
                    }
                    this.GaldaRixSettings.GaldaRix3DViewSettings.GaldaRixScale = this.GetGaldarixScale(targetScaleInt);

                    // Background Asssing
                    GaldaRixViewSettings target3dViewSettings = this.GaldaRixSettings.GaldaRix3DViewSettings;
                    Configure3DBackground(default3dNode, target3dViewSettings);

                }

                // Every Custom child under ThreeD becomes one override, appended in document order
                // after any entries the list already holds.
                IList<XmlNode> custom3dNodes = threedNode.GetNodeListByName("Custom");

                foreach (XmlNode customNode in custom3dNodes)
                {
                    GaldaRixOverrideSettings tempGaldarixOverrideSettings = new();

                    // Categories live in one comma-separated List attribute; GetBuiltInCategories
                    // drops entries it cannot use.
                    string hashCodesStr = customNode.GetValueFromChildNode("Categories", "List");
                    tempGaldarixOverrideSettings.AppliedCategories = GetBuiltInCategories(hashCodesStr);

                    int targetGaldarixViewInt = customNode.GetValueFromChildNodeAsInt("View", "Selected");
                    tempGaldarixOverrideSettings.GaldarixViewType = this.GetGaldarixViewType(targetGaldarixViewInt);

                    int targetDisplayStyleInt = customNode.GetValueFromChildNodeAsInt("DisplayStyle", "Selected");
                    tempGaldarixOverrideSettings.DisplayStyle = this.GetDisplayStyle(targetDisplayStyleInt);

                    int targetDetailLevelInt = customNode.GetValueFromChildNodeAsInt("DetailLevel", "Selected");
                    tempGaldarixOverrideSettings.DetailLevel = this.GetDetailLevel(targetDetailLevelInt);

                    // Stored as a raw number here, while the default 3D view casts it through
                    // GetGaldarixScale.
                    tempGaldarixOverrideSettings.GaldaRixScaleHashCode = 6; // default scale value
                    if (!string.IsNullOrWhiteSpace(customNode.GetValueFromChildNode("Scale", "Selected")))
                    {
                        tempGaldarixOverrideSettings.GaldaRixScaleHashCode = customNode.GetValueFromChildNodeAsInt("Scale", "Selected");
                    }

                    Configure3DBackground(customNode, tempGaldarixOverrideSettings);

                    this.GaldaRixSettings.GaldaRix3DoverrideSettingsList.Add(tempGaldarixOverrideSettings);
                }
            }
        }

        /// <summary>
        /// Each of the four background fields is assigned only when its Selected attribute is
        /// non-blank, so a file lacking one keeps the target's existing value; override objects
        /// pass through here too.
        /// </summary>
        private static void Configure3DBackground(XmlNode default3dNode, GaldaRixViewSettings galdarix3DViewSettings)
        {
            if (!string.IsNullOrWhiteSpace(default3dNode.GetValueFromChildNode("Background3D", "Selected")))
            {
                galdarix3DViewSettings.Background3D = default3dNode.GetValueFromChildNodeAsInt("Background3D", "Selected");
            }
            if (!string.IsNullOrWhiteSpace(default3dNode.GetValueFromChildNode("SkyColorValue", "Selected")))
            {
                galdarix3DViewSettings.SkyColorValue = default3dNode.GetValueFromChildNodeAsInt("SkyColorValue", "Selected");
            }
            if (!string.IsNullOrWhiteSpace(default3dNode.GetValueFromChildNode("HorizonColorValue", "Selected")))
            {
                galdarix3DViewSettings.HorizonColorValue = default3dNode.GetValueFromChildNodeAsInt("HorizonColorValue", "Selected");
            }
            if (!string.IsNullOrWhiteSpace(default3dNode.GetValueFromChildNode("GroundColorValue", "Selected")))
            {
                galdarix3DViewSettings.GroundColorValue = default3dNode.GetValueFromChildNodeAsInt("GroundColorValue", "Selected");
            }
        }

        /// <summary>
        /// Read Xml for general settings
        /// </summary>
        private void ConfigureSettings(XmlNode rootNode)
        {
            // All general values come from this node; Name, Expansion, Lock3dView and
            // SubCategoriesToHide are attributes of its View child. The boolean reads pass true as
            // the third argument only for HideDimensions, HideRefPlanes, HideRefLines and
            // HideRefPoints.
            XmlNode settingsNode = rootNode.LookUpNode("Settings");

            // Read data from Export Image
            this.GaldaRixSettings.BIMetageneralSettings.ExportImages = settingsNode.GetValueFromChildNodeAsBool("ExportImages", "IsChecked", false);

            //Read data from GradientBackGround
            this.GaldaRixSettings.BIMetageneralSettings.GradientBackground = settingsNode.GetValueFromChildNodeAsBool("GradientBackground", "IsChecked", false);

            // Read data from SetInvisibleLines
            this.GaldaRixSettings.BIMetageneralSettings.HideInvisibleLines = settingsNode.GetValueFromChildNodeAsBool("HideInvisibleLines", "IsChecked", false);

            // Read data from SetFlipControls
            this.GaldaRixSettings.BIMetageneralSettings.HideFlipControls = settingsNode.GetValueFromChildNodeAsBool("HideFlipControls", "IsChecked", false);

            // Read data from HideCalculationPoint
            this.GaldaRixSettings.BIMetageneralSettings.HideCalculationPoint = settingsNode.GetValueFromChildNodeAsBool("HideCalculationPoint", "IsChecked", false);

            // Read data from LoackThreeD
            this.GaldaRixSettings.BIMetageneralSettings.Lock3dView = settingsNode.GetValueFromChildNodeAsBool("View", "Lock3dView", false);

            // Read data from SubCategories
            this.GaldaRixSettings.BIMetageneralSettings.SubCategoriesToHide = settingsNode.GetValueFromChildNode("View", "SubCategoriesToHide");

            // Read data from Hide Dimensions
            this.GaldaRixSettings.BIMetageneralSettings.HideDimensions = settingsNode.GetValueFromChildNodeAsBool("HideDimensions", "IsChecked", true);

            // Read data from Hide RefPlanes
            this.GaldaRixSettings.BIMetageneralSettings.HideRefPlanes = settingsNode.GetValueFromChildNodeAsBool("HideRefPlanes", "IsChecked", true);

            // Read data from Hide RefLines
            this.GaldaRixSettings.BIMetageneralSettings.HideRefLines = settingsNode.GetValueFromChildNodeAsBool("HideRefLines", "IsChecked", true);

            // Read data from Hide RefPoints
            this.GaldaRixSettings.BIMetageneralSettings.HideRefPoints = settingsNode.GetValueFromChildNodeAsBool("HideRefPoints", "IsChecked", true);

            // Read data from Hide TextNotes
            this.GaldaRixSettings.BIMetageneralSettings.HideTextNotes = settingsNode.GetValueFromChildNodeAsBool("HideTextNotes", "IsChecked", false);

            // Read data from CustomViewName
            this.GaldaRixSettings.BIMetageneralSettings.CustomViewName = settingsNode.GetValueFromChildNode("View", "Name");

            // Read data from CustomViewExpansionValue
            double viewExpansionAsDouble = settingsNode.GetValueFromChildNodeAsDouble("View", "Expansion");
            // A zero result, including an Expansion saved as 0, becomes 110 before clamping.
            if (viewExpansionAsDouble == 0) { viewExpansionAsDouble = 110; }

            // Runs after the zero check: 250 becomes 200, 5 and -3 become 10, and 110 passes
            // unchanged.
            viewExpansionAsDouble = Math.Max(Math.Min(viewExpansionAsDouble, 200), 10); // Maximum 200, Minimum, 10
            this.GaldaRixSettings.BIMetageneralSettings.ViewExpansion = viewExpansionAsDouble;

            // Read data from AutoSave
            this.GaldaRixSettings.BIMetageneralSettings.AutoSave = settingsNode.GetValueFromChildNodeAsBool("AutoSave", "IsChecked", false);

            //Read data from ProjectFrontViews
            this.GaldaRixSettings.BIMetageneralSettings.ProjectVisibily = settingsNode.GetValueFromChildNodeAsBool("ProjectVisibility", "IsChecked", false);

            //Read data from SmoothLines
            this.GaldaRixSettings.BIMetageneralSettings.SmoothEdges = settingsNode.GetValueFromChildNodeAsBool("SmoothLines", "IsChecked", false);

            //Read data from HideImportedElements
            this.GaldaRixSettings.BIMetageneralSettings.HideImportedElements = settingsNode.GetValueFromChildNodeAsBool("HideImportedElements", "IsChecked", false);

            //Read data from HideHosts
            this.GaldaRixSettings.BIMetageneralSettings.HideHostElements = settingsNode.GetValueFromChildNodeAsBool("HideHosts", "IsChecked", false);

            //Read data from HideConnector
            this.GaldaRixSettings.BIMetageneralSettings.HideConnectors = settingsNode.GetValueFromChildNodeAsBool("HideConnector", "IsChecked", false);

            //Read data from HideVoidElemens
            this.GaldaRixSettings.BIMetageneralSettings.HideVoidElemens = settingsNode.GetValueFromChildNodeAsBool("HideVoidElements", "IsChecked", false);

            // Read data from LightSources
            this.GaldaRixSettings.BIMetageneralSettings.HideLightSources = settingsNode.GetValueFromChildNodeAsBool("HideLightSources", "IsChecked", false);
        }

        /// <summary>
        /// Read Xml for 2D View Default settings
        /// </summary>
        private void Configure2DViewSettings(XmlNode rootNode)
        {
            // The 2D section has no View type and reads Scale without the blank check used for 3D.
            XmlNode twodNode = rootNode.LookUpNode("TwoD");

            if (twodNode != null)
            {
                XmlNode default2dNode = twodNode.LookUpNode("Default");

                if (default2dNode != null)
                {
                    int targetDisplayStyleInt = default2dNode.GetValueFromChildNodeAsInt("DisplayStyle", "Selected");
                    this.GaldaRixSettings.GaldaRix2DViewSettings.DisplayStyle = this.GetDisplayStyle(targetDisplayStyleInt);

                    int targetDetailLevelInt = default2dNode.GetValueFromChildNodeAsInt("DetailLevel", "Selected");
                    this.GaldaRixSettings.GaldaRix2DViewSettings.DetailLevel = this.GetDetailLevel(targetDetailLevelInt);

                    int targetScaleInt = default2dNode.GetValueFromChildNodeAsInt("Scale", "Selected");
                    this.GaldaRixSettings.GaldaRix2DViewSettings.GaldaRixScale = this.GetGaldarixScale(targetScaleInt);

                }
            }
        }

        /// <summary>
        /// Split always yields at least one piece, so an empty string gives one empty piece,
        /// TryParse fails and the list is empty. int.TryParse accepts surrounding whitespace, so
        /// for "a, 3" the "a" is dropped and " 3" becomes 3, kept only if BuiltInCategory defines
        /// it; numbers beyond int range are dropped.
        /// </summary>
        private List<BuiltInCategory> GetBuiltInCategories(string targetHashCodes)
        {
            List<BuiltInCategory> result = new List<BuiltInCategory>();
            string[] tempcategoryStrings = targetHashCodes.Split(',');
            if (tempcategoryStrings != null && tempcategoryStrings.Count() > 0)
            {
                foreach (string tempcateIdStr in tempcategoryStrings)
                {
                    int parseIdValue = -1;
                    if (int.TryParse(tempcateIdStr, out parseIdValue))
                    {
                        BuiltInCategory tempCateId = (BuiltInCategory)parseIdValue;
                        if (Enum.IsDefined(typeof(BuiltInCategory), tempCateId))
                        {
                            result.Add(tempCateId);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Any integer casts, so Enum.IsDefined decides: a number with no named GaldaRixViewType
        /// member becomes TopFrontRight.
        /// </summary>
        private GaldaRixViewType GetGaldarixViewType(int targetGaldarixViewInt)
        {
            GaldaRixViewType result = (GaldaRixViewType)targetGaldarixViewInt;
            if (!Enum.IsDefined(typeof(GaldaRixViewType), result)) { result = GaldaRixViewType.TopFrontRight; } // Default Value

            return result;
        }

        /// <summary>
        /// The numbers 0 to 4 are the file format. The saved GaldaRixDisplayStyleHashCode must use
        /// the same numbering for a value to survive a save and reload. Any other number becomes
        /// HLR.
        /// </summary>
        private DisplayStyle GetDisplayStyle(int targetDisplayStyleInt)
        {
            if (targetDisplayStyleInt == 0) { return DisplayStyle.Wireframe; }
            if (targetDisplayStyleInt == 1) { return DisplayStyle.HLR; }
            if (targetDisplayStyleInt == 2) { return DisplayStyle.ShadingWithEdges; }
            if (targetDisplayStyleInt == 3) { return DisplayStyle.FlatColors; }
            if (targetDisplayStyleInt == 4) { return DisplayStyle.Realistic; }

            return DisplayStyle.HLR; // Default Value
        }

        /// <summary>
        /// Only 0, 1 and 2 are recognised with Coarse as fallback, so an invalid number such as 5
        /// reads back the same as a stored 0.
        /// </summary>
        private ViewDetailLevel GetDetailLevel(int targetDetailLevel)
        {
            if (targetDetailLevel == 0) { return ViewDetailLevel.Coarse; }
            if (targetDetailLevel == 1) { return ViewDetailLevel.Medium; }
            if (targetDetailLevel == 2) { return ViewDetailLevel.Fine; }

            return ViewDetailLevel.Coarse; // Default Value
        }

        /// <summary>
        /// Unlike the other mappers, this cast has no range check or fallback: any integer passes
        /// through, named member or not.
        /// </summary>
        private GaldaRixScale GetGaldarixScale(int targetGaldarixScale)
        {
            return (GaldaRixScale)targetGaldarixScale;
        }

        /// <summary>
        /// Writes with StreamWriter's default UTF-8 encoding and rewinds to position 0 so the
        /// reader starts at the first byte. The writer is flushed but not disposed, because
        /// disposing it would also close the MemoryStream the caller still reads.
        /// </summary>
        private MemoryStream GenerateStreamFromString(string s)
        {
            MemoryStream stream = new MemoryStream();
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }
    }
}
