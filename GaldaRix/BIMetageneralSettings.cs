/*
 * Holds the add-in's general settings as a class that XmlSerializer can write and read, with every
 * property given a default by the constructor. Two properties guard their setters: the backup
 * count is kept at one or more, and a blank view name falls back to the default name text. The
 * backup count is marked XmlIgnore, so it is never persisted and starts at its default on each new
 * instance.
 */
namespace GaldaRix
{
    using System.Xml.Serialization;

    public class BIMetageneralSettings // It must be public for serialization.
    {
        private int numberOfRevitBackups;
        private string customViewName;

        /// <summary>
        ///     Set the general default setting values.
        /// </summary>
        public BIMetageneralSettings()
        {
            // XmlSerializer builds the object through this constructor before applying stored
            // values, so any setting missing from the XML keeps the default assigned here.
            SetDefaultSettings();
        }

        /// <summary>
        /// Unlike the two guarded properties below, this value has no range check; its default is
        /// 100.
        /// </summary>
        public double ViewExpansion { get; set; }
        public bool Lock3dView { get; set; }

        /// <summary>
        /// All subcategories to hide are held in one string, empty by default.
        /// </summary>
        public string SubCategoriesToHide { get; set; }

        #region Export images
        public bool ExportImages { get; set; }

        public bool GradientBackground { get; set; }

        public bool HideInvisibleLines { get; set; }

        public bool HideFlipControls { get; set; }

        public bool HideCalculationPoint { get; set; }

        public bool AutoSave { get; set; }
        #endregion Export images

        #region Preview
        public bool HideDimensions { get; set; }

        public bool HideRefPlanes { get; set; }

        public bool HideRefLines { get; set; }

        public bool HideRefPoints { get; set; }

        public bool HideTextNotes { get; set; }

        public bool HideHostElements { get; set; }

        public bool HideVoidElemens { get; set; }

        public bool HideLightSources { get; set; }

        public bool HideConnectors { get; set; }

        public bool HideImportedElements { get; set; }
        #endregion Preview

        #region Others
        public bool SmoothEdges { get; set; }

        public bool RefreshViewWhenSavingRfaFilesManually { get; set; }

        public bool ProjectVisibily { get; set; }

        /// <summary>
        /// Because this is skipped by XmlSerializer, a loaded instance always carries the
        /// constructor's value of 3.
        /// </summary>
        [XmlIgnore]
        public int NumberOfRevitBackups
        {
            get
            {
                return numberOfRevitBackups;
            }

            set
            {
                // Let us make a robust system. Value cannot be anything.
                this.numberOfRevitBackups = value > 1 ? value : 1;
            }
        }

        /// <summary>
        /// Written and read under the XML element "Name", not the property name.
        /// </summary>
        [XmlElement(ElementName = "Name")]
        public string CustomViewName
        {
            get
            {
                return customViewName;
            }

            set
            {
                // If value is empty, keep the default value.
                customViewName = string.IsNullOrWhiteSpace(value) ? "Resources.GaldaRixDefaultViewName" : value;
            }
        }

        #endregion Others

        #region Private methods
        /// <summary>
        /// Assigns through the properties, so the guarded setters run on these defaults too.
        /// </summary>
        private void SetDefaultSettings()
        {
            ExportImages = false;
            GradientBackground = true;
            HideInvisibleLines = true;
            HideFlipControls = true;
            HideCalculationPoint = true;
            AutoSave = true;
            HideDimensions = true;
            HideRefPlanes = true;
            HideRefLines = true;
            HideRefPoints = true;
            HideTextNotes = true;
            HideHostElements = true;
            HideConnectors = true;
            HideVoidElemens = true;
            HideLightSources = true;
            HideImportedElements = false;
            SmoothEdges = true;
            RefreshViewWhenSavingRfaFilesManually = true;
            ProjectVisibily = true;
            NumberOfRevitBackups = 3;
            CustomViewName = "Resources.GaldaRixDefaultViewName";
            ViewExpansion = 100;
            Lock3dView = false;
            SubCategoriesToHide = "";
        }
        #endregion Private methods
    }
}
