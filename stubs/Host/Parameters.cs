// Stand-in for the CAD host API (parameters and built-in ids): plain data and real maths, not the host.
// The numeric values of the enums are this stand-in's own.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Autodesk.Revit.DB
{
    public enum BuiltInParameter
    {
        INVALID = -1,
        ELEM_FAMILY_PARAM = -1000001,
        ELEM_TYPE_PARAM = -1000002,
        ELEM_FAMILY_AND_TYPE_PARAM = -1000003,
        ELEM_CATEGORY_PARAM = -1000004,
        ALL_MODEL_MARK = -1000007,
        IFC_GUID = -1000011,
        VIEW_PHASE = -1000015,
        ROOM_PHASE = -1000016
    }

    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_Walls = -2000001,
        OST_Floors = -2000004,
        OST_Furniture = -2000011,
        OST_Lines = -2000013
    }

    public enum StorageType
    {
        None,
        Integer,
        Double,
        String,
        ElementId
    }

    public abstract class Definition
    {
        private readonly ForgeTypeId m_groupTypeId;

        protected Definition(string name, ForgeTypeId groupTypeId)
        {
            Name = name;
            m_groupTypeId = groupTypeId;
        }

        public string Name { get; }

        public ForgeTypeId GetGroupTypeId() => m_groupTypeId;
    }

    public class InternalDefinition : Definition
    {
        public InternalDefinition(string name, BuiltInParameter builtInParameter = BuiltInParameter.INVALID, ForgeTypeId groupTypeId = null)
            : base(name, groupTypeId)
        {
            BuiltInParameter = builtInParameter;
        }

        public BuiltInParameter BuiltInParameter { get; }
    }

    // The storage type follows the value: string, int or bool, double, ElementId; null is None.
    public class Parameter : IDisposable
    {
        private readonly object m_value;

        public Parameter(Definition definition, object value, bool isReadOnly = false)
        {
            Definition = definition;
            IsReadOnly = isReadOnly;
            switch (value)
            {
                case null:
                    StorageType = StorageType.None;
                    break;
                case string s:
                    StorageType = StorageType.String;
                    m_value = s;
                    break;
                case int i:
                    StorageType = StorageType.Integer;
                    m_value = i;
                    break;
                case bool b:
                    StorageType = StorageType.Integer;
                    m_value = b ? 1 : 0;
                    break;
                case double d:
                    StorageType = StorageType.Double;
                    m_value = d;
                    break;
                case ElementId id:
                    StorageType = StorageType.ElementId;
                    m_value = id;
                    break;
                default:
                    throw new Autodesk.Revit.Exceptions.ArgumentException("Unsupported parameter value type " + value.GetType().Name + ".");
            }
        }

        public Parameter(string name, object value, bool isReadOnly = false)
            : this(new InternalDefinition(name), value, isReadOnly)
        {
        }

        public Parameter(BuiltInParameter parameterId, object value, bool isReadOnly = false)
            : this(new InternalDefinition(parameterId.ToString(), parameterId), value, isReadOnly)
        {
        }

        public Definition Definition { get; }
        public StorageType StorageType { get; }
        public bool IsReadOnly { get; }
        public Element Element { get; internal set; }

        public string AsString() => m_value as string;
        public int AsInteger() => m_value is int i ? i : 0;
        public double AsDouble() => m_value is double d ? d : 0.0;
        public ElementId AsElementId() => m_value as ElementId ?? ElementId.InvalidElementId;

        // An element id shows as the name of the element it refers to.
        public string AsValueString()
        {
            // Revit formats a double with the document's display units. This stub prints doubles
            // and integers as raw invariant-culture numbers, so a value of 2.5 shows as "2.5" with
            // no unit.
            switch (StorageType)
            {
                case StorageType.String:
                    return AsString();
                case StorageType.Integer:
                    return AsInteger().ToString(CultureInfo.InvariantCulture);
                case StorageType.Double:
                    return AsDouble().ToString(CultureInfo.InvariantCulture);
                case StorageType.ElementId:
                    return Element?.Document?.GetElement(AsElementId())?.Name;
                default:
                    return null;
            }
        }

        public void Dispose()
        {
        }
    }

    public class ParameterSet : IEnumerable<Parameter>
    {
        private readonly List<Parameter> m_parameters;

        internal ParameterSet(IEnumerable<Parameter> parameters)
        {
            m_parameters = new List<Parameter>(parameters);
        }

        public IEnumerator<Parameter> GetEnumerator() => m_parameters.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class LabelUtils
    {
        // The label of a parameter group from its type id, e.g. "autodesk.parameter.group:identityData-1.0.0"
        // gives "Identity Data"; the empty id is the group "Other".
        public static string GetLabelForGroup(ForgeTypeId groupTypeId)
        {
            // This stub reads a null id as empty and labels it Other, whereas Revit throws for a
            // null argument. The label is built from the id's own text rather than looked up, so
            // it is never localized as Revit's labels are.
            string id = groupTypeId?.TypeId ?? string.Empty;
            id = id.Substring(id.IndexOf(':') + 1);
            int version = id.IndexOf('-');
            if (version >= 0)
                id = id.Substring(0, version);
            if (id.Length == 0)
                return "Other";
            var label = new System.Text.StringBuilder();
            foreach (char c in id)
            {
                if (label.Length == 0)
                    label.Append(char.ToUpperInvariant(c));
                else
                    label.Append(char.IsUpper(c) ? " " + c : c.ToString());
            }
            return label.ToString();
        }
    }
}
