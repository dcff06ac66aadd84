/*
 * Marks Revit elements with a true/false flag kept in an extensible-storage schema identified by a
 * fixed GUID. The constructor reuses the schema if it is already registered and builds it
 * otherwise. It then creates one entity and looks up the schema's single field. SetGaldaRixView
 * writes the flag through that shared entity. GetGaldaRixView reads each element's own stored
 * entity.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System;
using System.Linq;

namespace GaldaRix.Managers
{
    class GaldaRixStorage:IDisposable
    {
        #region FIelds
        private Schema galdarixIDSchema;
        private Entity galdarixEntity;
        private Field galdarixFieldView;

        private string galdarixStorageSchemaName = "GaldaRix";
        private Guid galdarixStorageGUID = new Guid("6D1D64A0-A7ED-4775-B8BC-4C844576946B");
        #endregion FIelds

        public GaldaRixStorage()
        {
            var schemas = Schema.ListSchemas();
            this.galdarixIDSchema = schemas.FirstOrDefault(s => s.GUID == galdarixStorageGUID);

            if (this.galdarixIDSchema == null)
                this.galdarixIDSchema = CreateGaldaRixSchema();

            // One entity is shared by all Set calls, each of which stores the new value before
            // attaching it to the element.
            this.galdarixEntity = new Entity(galdarixIDSchema);
            this.galdarixFieldView = galdarixIDSchema.GetField("isGaldaRixFieldView");
        }

        internal void SetGaldaRixView(Element targetView,bool targetValue)
        {
            if (galdarixEntity != null)
            {
                if (galdarixFieldView == null)
                    galdarixIDSchema = CreateGaldaRixSchema();

                galdarixEntity.Set<bool>(galdarixFieldView, targetValue);
                targetView.SetEntity(galdarixEntity);
            }
        }

        /// <summary>
        /// Returns false when the schema, entity or field is missing, or when the element has no
        /// valid stored entity, so unmarked views read as false.
        /// </summary>
        internal bool GetGaldaRixView(Element targetView)
        {
            if (this.galdarixIDSchema != null && this.galdarixEntity != null && this.galdarixFieldView != null)
            {
                // Read into its own entity: a view without the marker gives an invalid one, which
                // must not replace the entity that later Set calls write.
                Entity storedEntity = targetView.GetEntity(galdarixIDSchema);

                if (storedEntity != null && storedEntity.IsValid())
                    return storedEntity.Get<bool>("isGaldaRixFieldView");
            }

            return false;
        }

        private Schema CreateGaldaRixSchema()
        {
            SchemaBuilder schemaBuilder = new SchemaBuilder(galdarixStorageGUID);
            schemaBuilder.SetSchemaName(galdarixStorageSchemaName);

            // create a field to store the view flag
            schemaBuilder.AddSimpleField("isGaldaRixFieldView", typeof(bool));

            // create the schema
            Schema schema = schemaBuilder.Finish();

            // Finish returning null is turned into an exception, so callers never get a null
            // schema.
            if (schema == null)
                throw new Exception("Schema can't be created!");

            return schema;
        }

        /// <summary>
        /// Releases the schema, the shared entity and the field handle; the instance shouldn't be
        /// used after this.
        /// </summary>
        public void Dispose()
        {
            this.galdarixIDSchema?.Dispose();
            this.galdarixEntity?.Dispose();
            this.galdarixFieldView?.Dispose();
        }
    }
}
