// Stand-in for the CAD host API (document and elements): plain data and real maths, not the host.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Autodesk.Revit.DB
{
    public class ElementId : IEquatable<ElementId>
    {
        public ElementId(int id)
            : this((long)id)
        {
        }

        public ElementId(long id)
        {
            Value = id;
        }

        public ElementId(BuiltInCategory id)
            : this((long)id)
        {
        }

        public static ElementId InvalidElementId { get; } = new ElementId(-1L);

        public long Value { get; }
        public int IntegerValue => (int)Value;

        public bool Equals(ElementId other) => !(other is null) && other.Value == Value;
        public override bool Equals(object obj) => Equals(obj as ElementId);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString();

        public static bool operator ==(ElementId left, ElementId right) => left is null ? right is null : left.Equals(right);
        public static bool operator !=(ElementId left, ElementId right) => !(left == right);
    }

    public class Color
    {
        private Color()
        {
        }

        public Color(byte red, byte green, byte blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
            IsValid = true;
        }

        /// <summary>
        /// Red, Green and Blue read 0 on this invalid colour; Revit throws when the components of
        /// an invalid colour are read.
        /// </summary>
        public static Color InvalidColorValue => new Color();

        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }
        public bool IsValid { get; }

        public override bool Equals(object obj)
        {
            return obj is Color other && other.IsValid == IsValid && other.Red == Red && other.Green == Green && other.Blue == Blue;
        }

        public override int GetHashCode() => IsValid ? (Red << 16) | (Green << 8) | Blue : -1;
    }

    public class ForgeTypeId
    {
        public ForgeTypeId(string typeId)
        {
            TypeId = typeId ?? string.Empty;
        }

        public string TypeId { get; }
    }

    public class Units
    {
    }

    // Elements get their id and UniqueId from AddElement; ids count up from 1 in each document.
    public class Document
    {
        private readonly List<Element> m_elements = new List<Element>();
        private readonly Dictionary<long, Element> m_elementsById = new Dictionary<long, Element>();
        private readonly Dictionary<string, Element> m_elementsByUniqueId = new Dictionary<string, Element>();
        private readonly Dictionary<BuiltInCategory, Category> m_categories = new Dictionary<BuiltInCategory, Category>();
        private readonly string m_guid;
        private long m_nextId = 1;

        public Document(string pathName)
        {
            PathName = pathName ?? string.Empty;
            string fileName = PathName.Substring(PathName.LastIndexOfAny(new[] { '\\', '/' }) + 1);
            int dot = fileName.LastIndexOf('.');
            Title = dot > 0 ? fileName.Substring(0, dot) : fileName;
            using (var md5 = MD5.Create())
            {
                m_guid = new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(PathName))).ToString();
            }
        }

        public string PathName { get; }
        public string Title { get; }
        public bool IsLinked { get; set; }

        internal IList<Element> Elements => m_elements;

        public T AddElement<T>(T element) where T : Element
        {
            if (element.Document != null)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The element already belongs to a document.");

            long id = m_nextId++;
            element.Id = new ElementId(id);
            element.UniqueId = string.Format("{0}-{1:x8}", m_guid, id);
            element.Document = this;
            m_elements.Add(element);
            m_elementsById[id] = element;
            m_elementsByUniqueId[element.UniqueId] = element;
            return element;
        }

        public Element GetElement(ElementId id)
        {
            if (id is null)
                return null;
            m_elementsById.TryGetValue(id.Value, out Element element);
            return element;
        }

        public Element GetElement(string uniqueId)
        {
            if (uniqueId is null)
                return null;
            m_elementsByUniqueId.TryGetValue(uniqueId, out Element element);
            return element;
        }

        internal Category GetCategory(BuiltInCategory categoryId)
        {
            if (categoryId == BuiltInCategory.INVALID)
                return null;
            if (!m_categories.TryGetValue(categoryId, out Category category))
            {
                category = new Category(new ElementId(categoryId), categoryId.ToString().Replace("OST_", ""));
                m_categories[categoryId] = category;
            }
            return category;
        }
    }

    public class Element : IDisposable
    {
        private readonly List<Parameter> m_parameters = new List<Parameter>();
        private readonly List<Parameter> m_hiddenParameters = new List<Parameter>();
        private BoundingBoxXYZ m_boundingBox;
        private ElementId m_typeId = ElementId.InvalidElementId;

        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
        public string UniqueId { get; internal set; } = string.Empty;
        public Document Document { get; internal set; }
        public virtual string Name { get; set; } = string.Empty;
        public Category Category { get; set; }
        public ParameterSet Parameters => new ParameterSet(m_parameters);

        // What the custom exporter replays for this element, in order.
        public IList<RenderNode> RenderNodes { get; } = new List<RenderNode>();

        public Parameter AddParameter(Parameter parameter)
        {
            parameter.Element = this;
            m_parameters.Add(parameter);
            return parameter;
        }

        // A built-in parameter that get_Parameter reaches but Parameters does not list.
        public Parameter AddHiddenParameter(Parameter parameter)
        {
            parameter.Element = this;
            m_hiddenParameters.Add(parameter);
            return parameter;
        }

        public Parameter get_Parameter(BuiltInParameter parameterId)
        {
            if (parameterId == BuiltInParameter.INVALID)
                return null;
            return m_parameters.Concat(m_hiddenParameters).FirstOrDefault(p => (p.Definition as InternalDefinition)?.BuiltInParameter == parameterId);
        }

        /// <summary>
        /// The view argument is ignored and the one stored box is copied for every view; Revit
        /// gives the element's box as shown in that view when a view is passed, and the model box
        /// for null.
        /// </summary>
        public BoundingBoxXYZ get_BoundingBox(View view) => m_boundingBox is null ? null : new BoundingBoxXYZ(m_boundingBox);

        public void SetBoundingBox(BoundingBoxXYZ box)
        {
            m_boundingBox = box is null ? null : new BoundingBoxXYZ(box);
        }

        public virtual ElementId GetTypeId() => m_typeId;

        public void ChangeTypeId(ElementId typeId)
        {
            m_typeId = typeId ?? ElementId.InvalidElementId;
        }

        /// <summary>
        /// Dispose does nothing here, so the element stays readable afterwards; in Revit a disposed
        /// element is no longer a valid object.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class ElementType : Element
    {
        public virtual string FamilyName { get; set; } = string.Empty;
    }

    public class Family : Element
    {
    }

    public class FamilySymbol : ElementType
    {
        public Family Family { get; set; }

        public override string FamilyName
        {
            get => Family?.Name ?? base.FamilyName;
            set => base.FamilyName = value;
        }
    }

    public class FamilyInstance : Element
    {
        private readonly List<FamilyInstance> m_subComponents = new List<FamilyInstance>();

        public FamilySymbol Symbol { get; set; }
        public Element SuperComponent { get; private set; }

        public void AddSubComponent(FamilyInstance subComponent)
        {
            subComponent.SuperComponent = this;
            m_subComponents.Add(subComponent);
        }

        public ICollection<ElementId> GetSubComponentIds() => m_subComponents.Select(s => s.Id).ToList();

        public override ElementId GetTypeId() => Symbol?.Id ?? base.GetTypeId();
    }

    public class Wall : Element
    {
    }

    public class Level : Element
    {
        public ElementId AssociatedPlanViewId { get; set; } = ElementId.InvalidElementId;

        /// <summary>
        /// Returns whatever was stored; Revit searches the document for the plan view associated
        /// with the level.
        /// </summary>
        public ElementId FindAssociatedPlanViewId() => AssociatedPlanViewId;
    }

    public class Phase : Element
    {
    }

    public class GraphicsStyle : Element
    {
        public Category GraphicsStyleCategory { get; set; }
    }

    public class Material : Element
    {
        public Color Color { get; set; } = new Color(128, 128, 128);
        public int Transparency { get; set; }
    }

    public class RevitLinkType : ElementType
    {
    }

    public class RevitLinkInstance : Element
    {
        private readonly Document m_linkDocument;
        private readonly Transform m_totalTransform;

        public RevitLinkInstance(Document linkDocument, Transform totalTransform)
        {
            m_linkDocument = linkDocument;
            m_totalTransform = new Transform(totalTransform ?? Transform.Identity);
            if (linkDocument != null)
                linkDocument.IsLinked = true;
        }

        public Document GetLinkDocument() => m_linkDocument;
        public Transform GetTotalTransform() => new Transform(m_totalTransform);
    }

    public class Category : IDisposable
    {
        public Category(ElementId id, string name)
        {
            Id = id;
            Name = name;
        }

        public ElementId Id { get; }
        public string Name { get; set; }
        public Color LineColor { get; set; } = Color.InvalidColorValue;

        // One category object per document and built-in category.
        public static Category GetCategory(Document document, BuiltInCategory categoryId) => document.GetCategory(categoryId);

        /// <summary>
        /// Empty here as well, unlike Revit, where a disposed category object can no longer be
        /// used.
        /// </summary>
        public void Dispose()
        {
        }
    }

    // The solid of a room or space is given when the model is built.
    public class SpatialElement : Element
    {
        public Solid Solid { get; set; }
    }

    public class SpatialElementGeometryCalculator
    {
        public SpatialElementGeometryCalculator(Document document)
        {
        }

        /// <summary>
        /// Only checks that a solid was given; Revit decides from the room or space itself,
        /// returning false when it is not placed or not bounded.
        /// </summary>
        public static bool CanCalculateGeometry(SpatialElement spatialElement) => spatialElement?.Solid != null;

        public SpatialElementGeometryResults CalculateSpatialElementGeometry(SpatialElement spatialElement)
        {
            if (!CanCalculateGeometry(spatialElement))
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The spatial element has no geometry.");
            return new SpatialElementGeometryResults(spatialElement.Solid);
        }
    }

    public class SpatialElementGeometryResults
    {
        private readonly Solid m_solid;

        internal SpatialElementGeometryResults(Solid solid)
        {
            m_solid = solid;
        }

        public Solid GetGeometry() => m_solid;
    }
}
