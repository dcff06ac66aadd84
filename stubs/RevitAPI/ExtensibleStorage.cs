// Stand-in for Revit's RevitAPI.dll: extensible storage. Schemas are registered for the session by
// GUID; an entity keeps field values and is stored per element (Element.GetEntity/SetEntity).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public class Schema : IDisposable
    {
        private static readonly List<Schema> Registered = new List<Schema>();
        internal readonly Dictionary<string, Field> Fields;

        internal Schema(Guid guid, Dictionary<string, Field> fields)
        {
            GUID = guid;
            Fields = fields;
        }

        public Guid GUID { get; }

        public static IList<Schema> ListSchemas() { lock (Registered) return Registered.ToList(); }
        internal static Schema Lookup(Guid guid) => ListSchemas().FirstOrDefault(s => s.GUID == guid);
        public Field GetField(string fieldName) => Fields.TryGetValue(fieldName, out var f) ? f : null;

        internal static Schema Register(Schema schema)
        {
            lock (Registered)
            {
                if (Registered.Any(s => s.GUID == schema.GUID))
                    throw new Exceptions.ArgumentException("A schema with this GUID is already registered.");
                Registered.Add(schema);
            }
            return schema;
        }

        /// <summary>A schema stays registered for the session; disposing the handle changes nothing.</summary>
        public void Dispose() { }
    }

    public class Field : IDisposable
    {
        internal Field(string name, Type valueType)
        {
            FieldName = name;
            ValueType = valueType;
        }

        internal string FieldName { get; }
        internal Type ValueType { get; }
        public void Dispose() { }
    }

    public class FieldBuilder : IDisposable
    {
        internal FieldBuilder() { }
        public void Dispose() { }
    }

    public class SchemaBuilder : IDisposable
    {
        private readonly Guid guid;
        private readonly Dictionary<string, Field> fields = new Dictionary<string, Field>();

        public SchemaBuilder(Guid guid) { this.guid = guid; }

        /// <summary>
        /// The name is ignored in this stub; Revit keeps it as the schema's SchemaName.
        /// </summary>
        public SchemaBuilder SetSchemaName(string name) => this;

        /// <summary>
        /// The text is ignored in this stub; Revit keeps it as the schema's Documentation.
        /// </summary>
        public SchemaBuilder SetDocumentation(string documentation) => this;

        public FieldBuilder AddSimpleField(string fieldName, Type fieldType)
        {
            fields.Add(fieldName, new Field(fieldName, fieldType));
            return new FieldBuilder();
        }

        public Schema Finish() => Schema.Register(new Schema(guid, fields));
        public void Dispose() { }
    }

    public class Entity : IDisposable
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        /// <summary>An invalid entity, as Element.GetEntity returns for an element without one.</summary>
        public Entity() { }

        public Entity(Schema schema) { Schema = schema; }

        public Entity(Guid guid) : this(Schema.Lookup(guid) ?? throw new Exceptions.ArgumentException("No schema has this GUID.")) { }

        internal Schema Schema { get; }

        public bool IsValid() => Schema != null;

        public void Set<FieldType>(Field field, FieldType value)
        {
            if (!IsValid() || field == null || !Schema.Fields.ContainsValue(field))
                throw new Exceptions.ArgumentException("The field does not belong to the entity's schema.");
            if (!field.ValueType.IsAssignableFrom(typeof(FieldType)))
                throw new Exceptions.ArgumentException("The value does not fit the field's type.");
            values[field.FieldName] = value;
        }

        public FieldType Get<FieldType>(string fieldName)
        {
            if (!IsValid())
                throw new Exceptions.InvalidOperationException("The entity is not valid.");
            var field = Schema.GetField(fieldName) ?? throw new Exceptions.ArgumentException("No field has this name.");
            if (field.ValueType != typeof(FieldType))
                throw new Exceptions.ArgumentException("The field holds another type.");
            return values.TryGetValue(fieldName, out var value) ? (FieldType)value : default;
        }

        internal Entity Copy()
        {
            var copy = new Entity(Schema);
            foreach (var pair in values)
                copy.values[pair.Key] = pair.Value;
            return copy;
        }

        public void Dispose() { }
    }
}
