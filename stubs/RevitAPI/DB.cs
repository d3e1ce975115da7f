// Stand-in for Revit's API (Autodesk.Revit.DB, .Creation, .Attributes): Revit can't run here.
// A plain in-memory model holding only the members that this project, its example and its tests call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { }
    }
}

namespace Autodesk.Revit.Creation
{
    public class Document
    {
        private readonly DB.Document document;
        internal Document(DB.Document document) { this.document = document; }

        public DB.Opening NewOpening(DB.Wall wall, DB.XYZ pntStart, DB.XYZ pntEnd) => new DB.Opening(document, wall, pntStart, pntEnd);
    }
}

namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory { OST_Doors = -4, OST_Windows, OST_GenericModel, OST_Furniture }
    public enum BuiltInParameter { WALL_USER_HEIGHT_PARAM, CURVE_ELEM_LENGTH, FLOOR_HEIGHTABOVELEVEL_PARAM, FLOOR_ATTR_THICKNESS_PARAM }
    public enum WallKind { Basic, Curtain }
    public enum MaterialFunctionAssignment { Structure, Finish1 }
    public enum ViewDetailLevel { Coarse, Fine }
    public enum FailureSeverity { Warning, Error }
    public enum FailureProcessingResult { Continue }

    public class ElementId
    {
        public ElementId(long id) { Value = id; }
        public long Value { get; }
        public override string ToString() => Value.ToString();
    }

    public class ElementSet { }

    public class Category
    {
        internal Category(BuiltInCategory category) { Id = new ElementId((long)category); }
        public ElementId Id { get; }
    }

    public class Document
    {
        private readonly Dictionary<long, Element> elements = new Dictionary<long, Element>();
        public Document() { Create = new Creation.Document(this); }

        public Creation.Document Create { get; }
        internal IEnumerable<Element> Elements => elements.Values;

        internal ElementId Add(Element element)
        {
            var id = new ElementId(elements.Count + 1);
            elements[id.Value] = element;
            return id;
        }

        public Element GetElement(ElementId id) => id != null && elements.TryGetValue(id.Value, out var e) ? e : null;
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> elements;
        public FilteredElementCollector(Document document) { elements = document.Elements; }

        public FilteredElementCollector OfClass(Type type) { elements = elements.Where(type.IsInstanceOfType); return this; }
        public FilteredElementCollector WhereElementIsNotElementType() { elements = elements.Where(e => !(e is ElementType)); return this; }
        public ICollection<Element> ToElements() => elements.ToList();
        public IEnumerator<Element> GetEnumerator() => elements.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Changes apply at once; failures and rolling back are not modelled.</summary>
    public class Transaction : IDisposable
    {
        public Transaction(Document document, string name) { }

        public void Start() { }
        public void Commit() { }
        public FailureHandlingOptions GetFailureHandlingOptions() => new FailureHandlingOptions();
        public void SetFailureHandlingOptions(FailureHandlingOptions failureOptions) { }
        public void Dispose() { }
    }

    public class FailureHandlingOptions
    {
        public void SetFailuresPreprocessor(IFailuresPreprocessor preprocessor) { }
    }

    public interface IFailuresPreprocessor
    {
        FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
    }

    public class FailureMessageAccessor
    {
        private readonly FailureSeverity severity;
        public FailureMessageAccessor(FailureSeverity severity) { this.severity = severity; }
        public FailureSeverity GetSeverity() => severity;
    }

    public class FailuresAccessor
    {
        private readonly List<FailureMessageAccessor> messages;
        public FailuresAccessor(IEnumerable<FailureMessageAccessor> messages) { this.messages = messages.ToList(); }

        public IList<FailureMessageAccessor> GetFailureMessages() => messages.ToList();
        public void DeleteWarning(FailureMessageAccessor message) => messages.Remove(message);
    }

    public class Parameter
    {
        private object value;
        internal Parameter(object value, bool isReadOnly) { this.value = value; IsReadOnly = isReadOnly; }

        public bool IsReadOnly { get; }
        public double AsDouble() => value is double d ? d : 0.0;
        public string AsString() => value as string;
        public bool Set(string text) => Store(text);
        public bool Set(double number) => Store(number);

        private bool Store(object newValue)
        {
            if (IsReadOnly) return false;
            value = newValue;
            return true;
        }
    }

    public class Element
    {
        private readonly Dictionary<string, Parameter> parameters = new Dictionary<string, Parameter>();
        protected Element(Document document, string name) { Document = document; Name = name; Id = document.Add(this); }

        public Document Document { get; }
        public ElementId Id { get; private set; }
        public string Name { get; set; }
        public Category Category { get; protected set; }
        public ElementId LevelId { get; protected set; }
        public Location Location { get; protected set; }

        public Parameter get_Parameter(BuiltInParameter parameterId) => LookupParameter(parameterId.ToString());
        public Parameter LookupParameter(string name) => parameters.TryGetValue(name, out var p) ? p : null;
        /// <summary>Stand-in for binding a project parameter to this element.</summary>
        public Parameter AddParameter(string name, object value, bool isReadOnly = false) => parameters[name] = new Parameter(value, isReadOnly);

        internal void ReRegister() { Id = Document.Add(this); }
    }

    public class ElementType : Element
    {
        protected ElementType(Document document, string name) : base(document, name) { }

        public ElementType Duplicate(string name)
        {
            var copy = (ElementType)MemberwiseClone();
            copy.Name = name;
            copy.ReRegister();
            return copy;
        }
    }

    public class HostObjAttributes : ElementType
    {
        private CompoundStructure structure;
        protected HostObjAttributes(Document document, string name) : base(document, name) { }

        public CompoundStructure GetCompoundStructure() => structure == null ? null : CompoundStructure.CreateSimpleCompoundStructure(structure.GetLayers());
        public void SetCompoundStructure(CompoundStructure compoundStructure) { structure = CompoundStructure.CreateSimpleCompoundStructure(compoundStructure.GetLayers()); }
        internal double Thickness => structure?.GetLayers().Sum(l => l.Width) ?? 0.0;
    }

    public class WallType : HostObjAttributes
    {
        public WallType(Document document, string name) : base(document, name) { }
        public WallKind Kind { get; set; } = WallKind.Basic;
        public double Width => Thickness;
    }

    public class FloorType : HostObjAttributes
    {
        public FloorType(Document document, string name) : base(document, name) { }
    }

    public class CompoundStructureLayer
    {
        public CompoundStructureLayer(double width, MaterialFunctionAssignment function, ElementId materialId)
        {
            Width = width; Function = function; MaterialId = materialId;
        }
        public double Width { get; }
        public MaterialFunctionAssignment Function { get; }
        public ElementId MaterialId { get; }
    }

    public class CompoundStructure
    {
        private List<CompoundStructureLayer> layers;
        private CompoundStructure(IEnumerable<CompoundStructureLayer> layers) { this.layers = layers.ToList(); }

        public static CompoundStructure CreateSimpleCompoundStructure(IList<CompoundStructureLayer> layers) => new CompoundStructure(layers);
        public IList<CompoundStructureLayer> GetLayers() => layers.ToList();
        public void SetLayers(IList<CompoundStructureLayer> newLayers) { layers = newLayers.ToList(); }
    }

    public class Color
    {
        public Color(byte red, byte green, byte blue) { Red = red; Green = green; Blue = blue; }
        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }
    }

    public class Material : Element
    {
        private Material(Document document, string name) : base(document, name) { }
        public static ElementId Create(Document document, string name) => new Material(document, name).Id;
        public Color Color { get; set; }
    }

    public class Level : Element
    {
        private Level(Document document) : base(document, "Nivel") { }
        /// <summary>The elevation is not modelled.</summary>
        public static Level Create(Document document, double elevation) => new Level(document);
    }

    public class Location { }

    public class LocationCurve : Location
    {
        internal LocationCurve(Curve curve) { Curve = curve; }
        public Curve Curve { get; }
    }

    public abstract class Curve
    {
        public abstract XYZ GetEndPoint(int index);
        public double Length => (GetEndPoint(1) - GetEndPoint(0)).GetLength();
    }

    public class Line : Curve
    {
        private readonly XYZ start, end;
        private Line(XYZ start, XYZ end) { this.start = start; this.end = end; }

        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2) => new Line(endpoint1, endpoint2);
        public override XYZ GetEndPoint(int index) => index == 0 ? start : end;
        public XYZ Direction => (end - start).Normalize();
    }

    public class CurveArray : List<Curve> { }
    public class CurveArrArray : List<CurveArray> { }

    public class CurveLoop : List<Curve>
    {
        public static CurveLoop Create(IList<Curve> curves)
        {
            var loop = new CurveLoop();
            loop.AddRange(curves);
            return loop;
        }
    }

    public class Sketch : Element
    {
        internal Sketch(Document document, IEnumerable<CurveLoop> loops) : base(document, "Sketch")
        {
            Profile = new CurveArrArray();
            foreach (var loop in loops)
            {
                var array = new CurveArray();
                array.AddRange(loop);
                Profile.Add(array);
            }
        }
        public CurveArrArray Profile { get; }
    }

    public class Wall : Element
    {
        private readonly WallType type;
        private Wall(Document document, WallType type, Curve curve, ElementId levelId, double height) : base(document, type.Name)
        {
            this.type = type;
            Location = new LocationCurve(curve);
            LevelId = levelId;
            AddParameter(nameof(BuiltInParameter.WALL_USER_HEIGHT_PARAM), height);
            AddParameter(nameof(BuiltInParameter.CURVE_ELEM_LENGTH), curve.Length, true);
        }

        /// <summary>Base offset, flip and structural use are not modelled.</summary>
        public static Wall Create(Document document, Curve curve, ElementId wallTypeId, ElementId levelId, double height, double offset, bool flip, bool structural)
            => new Wall(document, (WallType)document.GetElement(wallTypeId), curve, levelId, height);

        public double Width => type.Width;

        /// <summary>The exterior side: the location line's direction turned a quarter to the left.</summary>
        public XYZ Orientation
        {
            get
            {
                var d = ((Line)((LocationCurve)Location).Curve).Direction;
                return new XYZ(-d.Y, d.X, 0);
            }
        }

        public ICollection<ElementId> FindInserts(bool addRectOpenings, bool includeShadows, bool includeEmbeddedWalls, bool includeSharedEmbeddedInserts)
            => Document.Elements
                .Where(e => (e is FamilyInstance fi && fi.Host == this) || (addRectOpenings && e is Opening o && o.Host == this))
                .Select(e => e.Id).ToList();
    }

    public class Floor : Element
    {
        private Floor(Document document, FloorType type, ElementId levelId, Sketch sketch) : base(document, type.Name)
        {
            LevelId = levelId;
            SketchId = sketch.Id;
            AddParameter(nameof(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM), 0.0);
            AddParameter(nameof(BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM), type.Thickness, true);
        }

        public static Floor Create(Document document, IList<CurveLoop> profile, ElementId floorTypeId, ElementId levelId)
            => new Floor(document, (FloorType)document.GetElement(floorTypeId), levelId, new Sketch(document, profile));

        public ElementId SketchId { get; }
    }

    public class FamilyInstance : Element
    {
        private readonly GeometryElement geometry;

        /// <summary>Stand-in for placing a hosted family: its category, host and geometry are given.</summary>
        public FamilyInstance(Document document, BuiltInCategory category, Element host, GeometryElement geometry) : base(document, category.ToString())
        {
            Category = new Category(category);
            Host = host;
            this.geometry = geometry;
        }

        public Element Host { get; }
        public GeometryElement get_Geometry(Options options) => geometry;
    }

    public class Opening : Element
    {
        internal Opening(Document document, Wall host, XYZ start, XYZ end) : base(document, "Opening")
        {
            Host = host;
            BoundaryRect = new List<XYZ> { start, end };
        }

        public Element Host { get; }
        public IList<XYZ> BoundaryRect { get; }
    }

    public class Options
    {
        public ViewDetailLevel DetailLevel { get; set; }
    }

    public class XYZ
    {
        public static readonly XYZ BasisZ = new XYZ(0, 0, 1);
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static XYZ operator *(XYZ a, double k) => new XYZ(a.X * k, a.Y * k, a.Z * k);
        public double DotProduct(XYZ other) => X * other.X + Y * other.Y + Z * other.Z;
        public double GetLength() => Math.Sqrt(DotProduct(this));
        public XYZ Normalize() => this * (1 / GetLength());
    }

    /// <summary>Only translations are modelled.</summary>
    public class Transform
    {
        private readonly XYZ origin;
        private Transform(XYZ origin) { this.origin = origin; }

        public static Transform Identity => new Transform(new XYZ(0, 0, 0));
        public static Transform CreateTranslation(XYZ vector) => new Transform(vector);
        public XYZ OfPoint(XYZ point) => point + origin;
        internal Transform Then(Transform outer) => new Transform(origin + outer.origin);
    }

    public abstract class GeometryObject
    {
        internal abstract GeometryObject Moved(Transform transform);
    }

    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        private readonly List<GeometryObject> objects;
        public GeometryElement(params GeometryObject[] objects) { this.objects = objects.ToList(); }

        internal override GeometryObject Moved(Transform transform) => new GeometryElement(objects.Select(o => o.Moved(transform)).ToArray());
        public IEnumerator<GeometryObject> GetEnumerator() => objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class GeometryInstance : GeometryObject
    {
        private readonly GeometryElement symbolGeometry;
        private readonly Transform transform;
        public GeometryInstance(GeometryElement symbolGeometry, Transform transform) { this.symbolGeometry = symbolGeometry; this.transform = transform; }

        public GeometryElement GetInstanceGeometry() => (GeometryElement)symbolGeometry.Moved(transform);
        internal override GeometryObject Moved(Transform outer) => new GeometryInstance(symbolGeometry, transform.Then(outer));
    }

    public class Solid : GeometryObject
    {
        public Solid(params Face[] faces) { Faces = new FaceArray(faces); }
        public FaceArray Faces { get; }
        internal override GeometryObject Moved(Transform transform) => new Solid(Faces.Select(f => new Face(f.Triangulate().Vertices.Select(transform.OfPoint).ToArray())).ToArray());
    }

    public class FaceArray : List<Face>
    {
        internal FaceArray(IEnumerable<Face> faces) : base(faces) { }
        public int Size => Count;
    }

    /// <summary>A planar face given by its corners; its triangulation keeps those corners as vertices.</summary>
    public class Face
    {
        private readonly XYZ[] corners;
        public Face(params XYZ[] corners) { this.corners = corners; }
        public Mesh Triangulate() => new Mesh(corners);
    }

    public class Mesh
    {
        internal Mesh(IList<XYZ> vertices) { Vertices = vertices; }
        public IList<XYZ> Vertices { get; }
    }

    public class ForgeTypeId
    {
        internal ForgeTypeId(double unitsPerFoot) { UnitsPerFoot = unitsPerFoot; }
        internal double UnitsPerFoot { get; }
    }

    public static class UnitTypeId
    {
        public static ForgeTypeId Meters { get; } = new ForgeTypeId(0.3048);
    }

    public static class UnitUtils
    {
        public static double ConvertFromInternalUnits(double value, ForgeTypeId unitTypeId) => value * unitTypeId.UnitsPerFoot;
    }
}
