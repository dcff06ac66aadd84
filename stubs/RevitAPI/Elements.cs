// Stand-in for Revit's RevitAPI.dll: elements, ids, categories, families and element filters, kept
// in memory. Members marked "stand-in" do not exist in Revit: the host (or a test) uses them to lay
// out a document.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
    public class ElementId : IEquatable<ElementId>, IComparable<ElementId>
    {
        public static ElementId InvalidElementId { get; } = new ElementId(-1);

        public ElementId(int id) { IntegerValue = id; }
        public ElementId(BuiltInCategory builtInCategory) : this((int)builtInCategory) { }

        public int IntegerValue { get; }

        public bool Equals(ElementId other) => other is object && other.IntegerValue == IntegerValue;
        public override bool Equals(object obj) => Equals(obj as ElementId);
        public override int GetHashCode() => IntegerValue;
        public int CompareTo(ElementId other) => IntegerValue.CompareTo(other?.IntegerValue ?? int.MinValue);
        public override string ToString() => IntegerValue.ToString();
        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    }

    public class Element : IDisposable
    {
        private readonly Dictionary<Guid, Entity> entities = new Dictionary<Guid, Entity>();

        public Document Document { get; internal set; }
        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
        public virtual string Name { get; set; } = "";
        /// <summary>Revit's is read-only; the stand-in's is set by the host.</summary>
        public Category Category { get; set; }
        /// <summary>Stand-in: the view that owns a view-specific element.</summary>
        public ElementId OwnerViewId { get; set; } = ElementId.InvalidElementId;
        public bool ViewSpecific => OwnerViewId != ElementId.InvalidElementId;
        internal ElementId TypeId { get; set; } = ElementId.InvalidElementId;
        internal BoundingBoxXYZ BoundingBox { get; set; }
        internal Dictionary<BuiltInParameter, Parameter> Parameters { get; } = new Dictionary<BuiltInParameter, Parameter>();

        public ElementId GetTypeId() => TypeId;

        public ElementId ChangeTypeId(ElementId typeId)
        {
            var old = TypeId;
            Document.Changed(() => TypeId = old);
            TypeId = typeId;
            return Id;
        }
        public BoundingBoxXYZ get_BoundingBox(View view) => BoundingBox;
        public GeometryElement get_Geometry(Options options) => new GeometryElement();
        public Parameter get_Parameter(BuiltInParameter parameterId) => Parameters.TryGetValue(parameterId, out var p) ? p : null;
        public bool IsHidden(View view) => view.HiddenElementIds.Contains(Id);

        /// <summary>Returns a copy of the stored entity, or an invalid entity when there is none.</summary>
        public Entity GetEntity(Schema schema)
        {
            return entities.TryGetValue(schema.GUID, out var entity) ? entity.Copy() : new Entity();
        }

        public void SetEntity(Entity entity)
        {
            if (entity == null || !entity.IsValid())
                throw new Exceptions.ArgumentException("The entity is not valid.");
            Keep(entity.Schema.GUID);
            entities[entity.Schema.GUID] = entity.Copy();
        }

        public bool DeleteEntity(Schema schema)
        {
            if (!entities.ContainsKey(schema.GUID))
                return false;
            Keep(schema.GUID);
            entities.Remove(schema.GUID);
            return true;
        }

        private void Keep(Guid guid)
        {
            var had = entities.TryGetValue(guid, out var old);
            Document.Changed(() => { if (had) entities[guid] = old; else entities.Remove(guid); });
        }

        public void Dispose() { }
    }

    public class ElementType : Element { public virtual string FamilyName => null; }
    public class Instance : Element { }
    public class FamilyInstance : Instance { }
    public class CombinableElement : Element { }
    public class Control : Element { }
    public class CurveElement : Element { public Element LineStyle { get; set; } }
    public class FilledRegion : Element { }
    public class PartMaker : Element { }
    public class GenericForm : CombinableElement { public bool IsSolid { get; set; } = true; }
    public class GraphicsStyle : Element { public Category GraphicsStyleCategory { get; set; } }

    public class Family : Element
    {
        public Category FamilyCategory { get; set; }
        internal List<ElementId> SymbolIds { get; } = new List<ElementId>();
        public ISet<ElementId> GetFamilySymbolIds() => new HashSet<ElementId>(SymbolIds);
    }

    public class FamilySymbol : ElementType { internal Family Family { get; set; } public override string FamilyName => Family?.Name; }

    public class FamilyManager
    {
        public FamilyTypeSet Types { get; } = new FamilyTypeSet();
        public FamilyParameterSet Parameters { get; } = new FamilyParameterSet();
        public FamilyType CurrentType { get; set; }

        public void DeleteCurrentType()
        {
            Types.Items.Remove(CurrentType);
            CurrentType = Types.Items.FirstOrDefault();
        }
    }

    public class FamilyType
    {
        internal FamilyType(string name) { Name = name; }
        public string Name { get; }
        internal Dictionary<FamilyParameter, object> Values { get; } = new Dictionary<FamilyParameter, object>();

        public double? AsDouble(FamilyParameter familyParameter) => Values.TryGetValue(familyParameter, out var v) ? (double?)Convert.ToDouble(v) : null;
        public int? AsInteger(FamilyParameter familyParameter) => Values.TryGetValue(familyParameter, out var v) ? (int?)Convert.ToInt32(v) : null;
        public string AsString(FamilyParameter familyParameter) => Values.TryGetValue(familyParameter, out var v) ? v as string : null;
        public ElementId AsElementId(FamilyParameter familyParameter) => Values.TryGetValue(familyParameter, out var v) ? v as ElementId : null;
    }

    public class FamilyTypeSet : IEnumerable
    {
        internal List<FamilyType> Items { get; } = new List<FamilyType>();
        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();
    }

    public class FamilyParameter
    {
        internal FamilyParameter(string name, StorageType storageType, ForgeTypeId unitTypeId = null)
        {
            Definition = new Definition(name);
            StorageType = storageType;
            UnitTypeId = unitTypeId ?? new ForgeTypeId("");
        }

        public Definition Definition { get; }
        public StorageType StorageType { get; }
        private ForgeTypeId UnitTypeId { get; }
        public ForgeTypeId GetUnitTypeId() => UnitTypeId;
    }

    public class FamilyParameterSet : IEnumerable
    {
        internal List<FamilyParameter> Items { get; } = new List<FamilyParameter>();
        public IEnumerator GetEnumerator() => Items.GetEnumerator();
    }

    public class Definition
    {
        internal Definition(string name) { Name = name; }
        public string Name { get; }
    }

    public enum StorageType { None, Integer, Double, String, ElementId }

    public class Parameter
    {
        internal Parameter(StorageType storageType, object value) { StorageType = storageType; Value = value; }
        public StorageType StorageType { get; }
        private object Value { get; }
        public int AsInteger() => Value is int i ? i : 0;
    }

    public enum BuiltInParameter { INVALID = -1, FAMILY_ALWAYS_VERTICAL }

    public enum CategoryType { Invalid, Model, Annotation, Internal, AnalyticalModel }

    public class Category
    {
        private readonly HashSet<ElementId> hiddenIn = new HashSet<ElementId>();

        internal Category(ElementId id, string name, CategoryType categoryType = CategoryType.Model)
        {
            Id = id;
            Name = name;
            CategoryType = categoryType;
        }

        public ElementId Id { get; }
        public string Name { get; set; }
        public CategoryType CategoryType { get; }
        public CategoryNameMap SubCategories { get; } = new CategoryNameMap();

        public bool get_Visible(View view) => !view.HiddenCategoryIds.Contains(Id);

        /// <summary>Every built-in category exists in every document, as in Revit.</summary>
        public static Category GetCategory(Document document, ElementId categoryId)
        {
            return document.Settings.Categories.Get(categoryId);
        }
    }

    public class CategoryNameMap : IEnumerable
    {
        internal readonly Dictionary<ElementId, Category> Items = new Dictionary<ElementId, Category>();
        public IEnumerator GetEnumerator() => Items.Values.ToList().GetEnumerator();
    }

    public class Categories : CategoryNameMap
    {
        internal Categories()
        {
            foreach (BuiltInCategory bic in Enum.GetValues(typeof(BuiltInCategory)))
                if (bic != BuiltInCategory.INVALID)
                    Get(new ElementId(bic));
        }

        internal Category Get(ElementId id)
        {
            if (!Enum.IsDefined(typeof(BuiltInCategory), id.IntegerValue))
                return null;
            if (!Items.TryGetValue(id, out var category))
                Items[id] = category = new Category(id, ((BuiltInCategory)id.IntegerValue).ToString().Substring(4));
            return category;
        }
    }

    public class ElementFilter : IDisposable
    {
        private readonly Func<Element, bool> passes;
        internal ElementFilter(Func<Element, bool> passes) { this.passes = passes; }
        internal bool Passes(Element element) => passes(element);
        public void Dispose() { }
    }

    public class ElementQuickFilter : ElementFilter
    {
        internal ElementQuickFilter(Func<Element, bool> passes) : base(passes) { }
    }

    public class ElementLogicalFilter : ElementFilter
    {
        internal ElementLogicalFilter(Func<Element, bool> passes) : base(passes) { }
    }

    public class ElementCategoryFilter : ElementQuickFilter
    {
        public ElementCategoryFilter(BuiltInCategory category) : this(new ElementId(category)) { }
        public ElementCategoryFilter(ElementId categoryId) : base(e => e.Category?.Id == categoryId) { }
    }

    public class ElementClassFilter : ElementQuickFilter
    {
        public ElementClassFilter(Type type) : base(type.IsInstanceOfType) { }
    }

    public class LogicalOrFilter : ElementLogicalFilter
    {
        public LogicalOrFilter(ElementFilter filter1, ElementFilter filter2) : this(new List<ElementFilter> { filter1, filter2 }) { }
        public LogicalOrFilter(IList<ElementFilter> filters) : base(e => filters.Any(f => f.Passes(e))) { }
    }

    public class FilteredElementCollector : IEnumerable<Element>, IDisposable
    {
        private IEnumerable<Element> elements;

        public FilteredElementCollector(Document document)
        {
            elements = document.Elements;
        }

        /// <summary>The elements visible in the view: those it owns and every element that is not view-specific.</summary>
        public FilteredElementCollector(Document document, ElementId viewId)
        {
            elements = document.Elements.Where(e => !e.ViewSpecific || e.OwnerViewId == viewId);
        }

        public FilteredElementCollector OfClass(Type type) => WherePasses(new ElementClassFilter(type));
        public FilteredElementCollector OfCategory(BuiltInCategory category) => WherePasses(new ElementCategoryFilter(category));
        public FilteredElementCollector WhereElementIsNotElementType() => WherePasses(new ElementFilter(e => !(e is ElementType)));

        public FilteredElementCollector WherePasses(ElementFilter filter)
        {
            elements = elements.Where(filter.Passes).ToList();
            return this;
        }

        public Element FirstElement() => elements.FirstOrDefault();
        public ICollection<ElementId> ToElementIds() => elements.Select(e => e.Id).ToList();
        public IList<Element> ToElements() => elements.ToList();
        public IEnumerator<Element> GetEnumerator() => elements.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void Dispose() { }
    }

    public class CopyPasteOptions : IDisposable
    {
        internal IDuplicateTypeNamesHandler DuplicateTypeNamesHandler { get; private set; }
        public void SetDuplicateTypeNamesHandler(IDuplicateTypeNamesHandler handler) => DuplicateTypeNamesHandler = handler;
        public void Dispose() { }
    }

    public interface IDuplicateTypeNamesHandler
    {
        DuplicateTypeAction OnDuplicateTypeNamesFound(DuplicateTypeNamesHandlerArgs args);
    }

    public enum DuplicateTypeAction { UseDestinationTypes = 1, Abort = 2 }

    /// <summary>Revit's names the types found; the add-in reads nothing of it.</summary>
    public class DuplicateTypeNamesHandlerArgs
    {
        internal DuplicateTypeNamesHandlerArgs() { }
    }

    public static class ElementTransformUtils
    {
        /// <summary>Copies the elements into another document and returns the copies' ids. As in Revit, no
        /// view-specific element can be copied this way: a copied view comes without its lines, text and
        /// detail items.</summary>
        public static ICollection<ElementId> CopyElements(Document sourceDocument, ICollection<ElementId> elementsToCopy,
            Document destinationDocument, Transform transform, CopyPasteOptions options)
        {
            var elements = GetElements(sourceDocument, elementsToCopy);
            if (elements.Any(e => e.ViewSpecific))
                throw new Exceptions.ArgumentException("Some of the elements cannot be copied, because they are view-specific.");
            return Paste(elements, destinationDocument, ElementId.InvalidElementId, options);
        }

        /// <summary>Copies elements of a view into a view of another document; the view-specific copies belong to that view.</summary>
        public static ICollection<ElementId> CopyElements(View sourceView, ICollection<ElementId> elementsToCopy,
            View destinationView, Transform additionalTransform, CopyPasteOptions options)
        {
            return Paste(GetElements(sourceView.Document, elementsToCopy), destinationView.Document, destinationView.Id, options);
        }

        private static List<Element> GetElements(Document document, ICollection<ElementId> ids)
        {
            if (ids.Count == 0)
                throw new Exceptions.ArgumentException("The given element id set is empty.");
            return ids.Select(id => document.GetElement(id) ?? throw new Exceptions.ArgumentException("An element to copy is not in the document.")).ToList();
        }

        /// <summary>A type whose family and name the destination already has is not copied again: the destination's type is
        /// kept, or the handler cancels the paste (without a handler Revit asks in its Duplicate Types dialog,
        /// whose OK keeps the destination's types, as here).</summary>
        private static ICollection<ElementId> Paste(List<Element> elements, Document destination, ElementId viewId, CopyPasteOptions options)
        {
            var duplicates = elements.Where(e => e is ElementType && new FilteredElementCollector(destination).OfClass(e.GetType())
                .Any(d => d.Name == e.Name && ((ElementType)d).FamilyName == ((ElementType)e).FamilyName && d.Category?.Id == e.Category?.Id)).ToList();
            if (duplicates.Any() && options?.DuplicateTypeNamesHandler?.OnDuplicateTypeNamesFound(new DuplicateTypeNamesHandlerArgs()) == DuplicateTypeAction.Abort)
                throw new Exceptions.InvalidOperationException("The paste was cancelled.");
            return elements.Except(duplicates).Select(e => CopyOne(e, destination, e.ViewSpecific ? viewId : ElementId.InvalidElementId).Id).ToList();
        }

        private static Element CopyOne(Element element, Document destination, ElementId ownerViewId)
        {
            var copy = (Element)Activator.CreateInstance(element.GetType());
            copy.Name = element.Name;
            copy.Category = element.Category == null ? null : Category.GetCategory(destination, element.Category.Id);
            copy.TypeId = element.TypeId;
            copy.OwnerViewId = ownerViewId;
            if (element is View view)
                ((View)copy).ViewType = view.ViewType;
            destination.Create(copy);
            // A copied family type joins the destination's family of that name, made when missing.
            if (element is FamilySymbol symbol && symbol.Family != null)
            {
                var family = new FilteredElementCollector(destination).OfClass(typeof(Family)).FirstOrDefault(f => f.Name == symbol.FamilyName) as Family
                    ?? destination.Create(new Family { Name = symbol.FamilyName, FamilyCategory = copy.Category });
                ((FamilySymbol)copy).Family = family;
                family.SymbolIds.Add(copy.Id);
            }
            return copy;
        }
    }

    public class Color : IDisposable
    {
        public Color(byte red, byte green, byte blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
            IsValid = true;
        }

        private Color() { }

        public static Color InvalidColorValue => new Color();
        public bool IsValid { get; }
        public byte Red { get; set; }
        public byte Green { get; set; }
        public byte Blue { get; set; }
        public void Dispose() { }
    }

    public class ForgeTypeId : IDisposable, IEquatable<ForgeTypeId>
    {
        public ForgeTypeId(string typeId) { TypeId = typeId; }
        public string TypeId { get; set; }
        public bool Equals(ForgeTypeId other) => other?.TypeId == TypeId;
        public override bool Equals(object obj) => Equals(obj as ForgeTypeId);
        public override int GetHashCode() => TypeId?.GetHashCode() ?? 0;
        public void Dispose() { }
    }

    /// <summary>Values are kept in Revit's internal units (feet); the stand-in knows feet, millimetres and metres.</summary>
    public static class UnitUtils
    {
        private static readonly Dictionary<string, double> PerFoot = new Dictionary<string, double>
        {
            ["autodesk.unit.unit:feet-1.0.1"] = 1,
            ["autodesk.unit.unit:millimeters-1.0.1"] = 304.8,
            ["autodesk.unit.unit:meters-1.0.1"] = 0.3048,
        };

        public static IList<ForgeTypeId> GetAllUnits() => PerFoot.Keys.Select(k => new ForgeTypeId(k)).ToList();

        public static double ConvertFromInternalUnits(double value, ForgeTypeId unitTypeId)
        {
            return PerFoot.TryGetValue(unitTypeId.TypeId, out var factor) ? value * factor : value;
        }
    }

    public class FailureMessageAccessor : IDisposable
    {
        internal FailureMessageAccessor(FailureSeverity severity) { Severity = severity; }
        internal FailureSeverity Severity { get; }
        public FailureSeverity GetSeverity() => Severity;
        public void Dispose() { }
    }

    public enum FailureSeverity { None, Warning, Error, DocumentCorruption }
    public enum FailureProcessingResult { Continue, ProceedWithRollBack, ProceedWithCommit, WaitForUserInput }

    public class FailuresAccessor : IDisposable
    {
        private readonly List<FailureMessageAccessor> messages;
        internal FailuresAccessor(IEnumerable<FailureMessageAccessor> messages) { this.messages = messages.ToList(); }
        public IList<FailureMessageAccessor> GetFailureMessages() => messages.ToList();
        public void DeleteWarning(FailureMessageAccessor failure) => messages.Remove(failure);
        public void ResolveFailure(FailureMessageAccessor failure) => messages.Remove(failure);
        public void Dispose() { }
    }
}

namespace Autodesk.Revit.DB.Events
{
    public class RevitAPIEventArgs : EventArgs { }
    public class RevitAPIPreEventArgs : RevitAPIEventArgs { }

    public class FailuresProcessingEventArgs : RevitAPIPreEventArgs
    {
        private readonly FailuresAccessor accessor;
        internal FailuresProcessingEventArgs(FailuresAccessor accessor) { this.accessor = accessor; }
        public FailuresAccessor GetFailuresAccessor() => accessor;
        // Revit goes on with the transaction as the result says; the stand-in raises no failures to act on.
        public void SetProcessingResult(FailureProcessingResult result) { }
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    /// <summary>Imported by the add-in; nothing of it is used.</summary>
    public static class NamespacePlaceholder { }
}
