// Stand-in for the CAD host API (appearance assets): plain data and real maths, not the host.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Visual
{
    // Any property may have connected properties, e.g. a colour with a connected bitmap asset.
    public class AssetProperty : IDisposable
    {
        private readonly List<AssetProperty> m_connectedProperties = new List<AssetProperty>();

        public AssetProperty(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public int NumberOfConnectedProperties => m_connectedProperties.Count;

        public AssetProperty GetConnectedProperty(int index) => m_connectedProperties[index];

        public void AddConnectedProperty(AssetProperty property)
        {
            m_connectedProperties.Add(property);
        }

        /// <summary>
        /// Does nothing here, unlike the Revit API, where Dispose releases the object's native
        /// resources.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class Asset : AssetProperty
    {
        private readonly List<AssetProperty> m_properties = new List<AssetProperty>();

        public Asset(string name)
            : base(name)
        {
        }

        public AssetProperty FindByName(string name) => m_properties.FirstOrDefault(p => p.Name == name);

        public void AddProperty(AssetProperty property)
        {
            m_properties.Add(property);
        }
    }

    public class AssetPropertyString : AssetProperty
    {
        public AssetPropertyString(string name, string value)
            : base(name)
        {
            Value = value;
        }

        public string Value { get; }
    }

    public class AssetPropertyDouble : AssetProperty
    {
        public AssetPropertyDouble(string name, double value)
            : base(name)
        {
            Value = value;
        }

        public double Value { get; }
    }

    // Four doubles in [0, 1], e.g. red, green, blue, alpha.
    public class AssetPropertyDoubleArray4d : AssetProperty
    {
        private readonly double[] m_values;

        public AssetPropertyDoubleArray4d(string name, double value0, double value1, double value2, double value3)
            : base(name)
        {
            m_values = new[] { value0, value1, value2, value3 };
        }

        public IList<double> GetValueAsDoubles() => new List<double>(m_values);
    }
}
