using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace GaldaRix.FamilyStorage
{
    /// <summary>
    /// Provides methods for saving, loading and resetting GaldaRix settings stored on a family document.
    /// </summary>
    public class GaldaRixFamilySettingsStorage : IDisposable
    {
        // GUID for our Settings object.
        // Can be generated at https://www.guidgenerator.com/online-guid-generator.aspx
        private Schema schema;
        private Entity entity;
        private Field galdarixSettingsField;

        private string schemaName = "GaldaRixFamilySettings";
        private Guid schemaGUID = new Guid("B94D8840-2FB0-475B-9DF0-1DF90C3F365C");

        /// <summary>
        /// Sets up the data schema (if it doesn't exist already in the document), and creates an entity.
        /// </summary>
        public GaldaRixFamilySettingsStorage()
        {
            // Look for existing schema (our data place)
            var schemas = Schema.ListSchemas();
            // Schemas are registered per session, so the GUID lookup avoids building a second
            // schema with the same GUID, which Finish would reject.
            schema = schemas.FirstOrDefault(s => s.GUID == schemaGUID);

            if (schema == null)
                EnsureSchemaCreated();

            entity = new Entity(schemaGUID);
        }

        /// <summary>
        /// Saves settings as an XML string on the document's owner family.
        /// </summary>
        public void Save(Document doc, GaldaRixSettings settings)
        {
            using (var writer = new StringWriter())
            using (var xmlWriter = XmlWriter.Create(writer))
            {
                var serializer = new XmlSerializer(typeof(GaldaRixSettings));

                // IsOverride is set on the caller's object before it is serialized, so the stored
                // copy always reads back as overridden and the caller's object is changed too.
                settings.IsOverride = true;
                serializer.Serialize(xmlWriter, settings);

                // retrieve xml string from memory stream
                string stringSettings = writer.ToString();

                // get the pointer to the data place
                Field galdarixSettingsField = schema.GetField("galdarixSettingsField");

                // save an xml string in the data place
                entity.Set(galdarixSettingsField, stringSettings);

                // save data to document
                doc.OwnerFamily.SetEntity(entity);
            }
        }

        /// <summary>
        /// Loads XML string as GaldaRixSettings object
        /// </summary>
        /// <returns>GaldaRixSettings object</returns>
        public GaldaRixSettings Load(Document doc)
        {
            // If the family has no entity, or the stored string is empty or not valid XML, Get or
            // Deserialize throws; TryLoadSettings turns that into null.
            entity = doc.OwnerFamily.GetEntity(schema);
            var stringSettings = entity.Get<string>("galdarixSettingsField");

            var serializer = new XmlSerializer(typeof(GaldaRixSettings));

            GaldaRixSettings settings;

            using (TextReader reader = new StringReader(stringSettings))
            {
                settings = (GaldaRixSettings)serializer.Deserialize(reader);
                // Sets IsOverride again in case the stored XML came from an older writer that did
                // not set it.
                if (settings != null)
                    settings.IsOverride = true;
            }

            return settings;
        }

        /// <summary>
        /// Returns null on any failure, so callers should treat null as meaning no stored settings.
        /// </summary>
        public GaldaRixSettings TryLoadSettings(Document doc)
        {
            GaldaRixSettings settings = null;
            try
            {
                settings = Load(doc);
            }
            catch
            {
                // forget about
            }
            return settings;
        }

        #region Private methods

        /// <summary>
        /// Creates the Extensible Data Storage schema that stores the settings on a family.
        /// </summary>
        /// <exception cref="Exception">Thrown when the schema can't be created.</exception>
        private void EnsureSchemaCreated()
        {
            var schemaBuilder = new SchemaBuilder(schemaGUID);
            schemaBuilder.SetDocumentation("This schema is used to hold GaldaRix Settings for this family.");
            schemaBuilder.SetSchemaName(schemaName);

            // create a field to store the GaldaRix Settings
            schemaBuilder.AddSimpleField("galdarixSettingsField", typeof(string));

            // create the schema
            schema = schemaBuilder.Finish();

            if (schema == null)
                throw new Exception("Schema can't be created!");
        }

        #endregion Private methods

        public void Reset(Document doc)
        {
            // Removes the stored settings, so later loads return null through TryLoadSettings.
            // Like Save, this needs an open transaction.
            doc.OwnerFamily.DeleteEntity(schema);
        }

        public void Dispose()
        {
            schema?.Dispose();
            entity?.Dispose();
            galdarixSettingsField?.Dispose();
        }
    }
}
