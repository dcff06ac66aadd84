namespace GaldaRix.Managers
{
    /// <summary>
    /// Marks views through Revit extensible storage, using one schema with a single boolean field,
    /// isGaldaRixFieldView. Dispose releases the schema, entity and field wrappers held here.
    /// </summary>
    internal class GaldaRixStorage : IDisposable
    {
        private Autodesk.Revit.DB.ExtensibleStorage.Schema galdarixIDSchema = null;
        private Autodesk.Revit.DB.ExtensibleStorage.Entity galdarixEntity = null;
        private Autodesk.Revit.DB.ExtensibleStorage.Field galdarixFieldView = null;
        private string galdarixStorageSchemaName = "GaldaRix";
        /// <summary>
        /// This GUID identifies the schema in every document; changing it orphans data already
        /// stored on views.
        /// </summary>
        private Guid galdarixStorageGUID = new Guid("6D1D64A0-A7ED-4775-B8BC-4C844576946B");

        public GaldaRixStorage()
        {
            // Schemas already loaded in the session are reused, because building a second schema
            // with the same GUID is not allowed.
            IList<Autodesk.Revit.DB.ExtensibleStorage.Schema> schemList = Autodesk.Revit.DB.ExtensibleStorage.Schema.ListSchemas();
            galdarixIDSchema = schemList.FirstOrDefault(s => s.GUID == galdarixStorageGUID);

            if (galdarixIDSchema == null)
            {
                //Invoke Schema
                galdarixIDSchema = CreateGaldaRixSchema();
            }

            //Get Schema Data
            galdarixEntity = new Autodesk.Revit.DB.ExtensibleStorage.Entity(galdarixIDSchema);
            // The field is looked up by name, so it must match the name used in
            // CreateGaldaRixSchema.
            galdarixFieldView = galdarixIDSchema.GetField("isGaldaRixFieldView");
        }

        internal void SetGaldaRixView(Autodesk.Revit.DB.Element targetView, bool targetValue)
        {
            if (galdarixEntity != null)
            {
                if (galdarixFieldView == null)
                {
                    //Invoke Schema
                    galdarixIDSchema = CreateGaldaRixSchema();
                }
                //Set schema data
                galdarixEntity.Set<Boolean>(galdarixFieldView, targetValue);

                //Set schema to element
                targetView.SetEntity(galdarixEntity);
            }
        }

        internal bool GetGaldaRixView(Autodesk.Revit.DB.Element targetView)
        {
            if (galdarixIDSchema != null && galdarixEntity != null && galdarixFieldView != null)
            {
                // Replaces the cached entity with the one read from the element; a view that has
                // never been marked comes back as an invalid entity and yields false.
                galdarixEntity = targetView.GetEntity(galdarixIDSchema);
                if (galdarixEntity != null && galdarixEntity.IsValid())
                {
                    bool result = galdarixEntity.Get<Boolean>("isGaldaRixFieldView");
                    return result;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Builds the schema under the fixed GUID and name with one boolean field.
        /// </summary>
        private Autodesk.Revit.DB.ExtensibleStorage.Schema CreateGaldaRixSchema()
        {
            Autodesk.Revit.DB.ExtensibleStorage.SchemaBuilder schemaBuilder = new Autodesk.Revit.DB.ExtensibleStorage.SchemaBuilder(galdarixStorageGUID);
            schemaBuilder.SetSchemaName(galdarixStorageSchemaName);
            schemaBuilder.AddSimpleField("isGaldaRixFieldView", typeof(Boolean));
            Autodesk.Revit.DB.ExtensibleStorage.Schema schema = schemaBuilder.Finish();
            if (schema == null)
            {
                throw new System.Exception("Schema can't be created!");
            }
            else
            {
                return schema;
            }
        }

        public void Dispose()
        {
            if (galdarixIDSchema != null)
            {
                galdarixIDSchema.Dispose();
            }

            if (galdarixEntity != null)
            {
                galdarixEntity.Dispose();
            }

            if (galdarixFieldView != null)
            {
                galdarixFieldView.Dispose();
            }
        }
    }
}
