using System;
using System.Collections.Generic;

namespace RVT2LMV
{
    /// <summary>
    /// Generic information used to export a symbol in the EntryTable.
    /// </summary>
    public class SharedSymbolData : IDisposable
    {
        #region private data members
        //Index of the symbol, associated a symbol in an EntryTable
        string m_symbolUniqueId;

        // Symbol geometry data, associated with material id.
        IDictionary<int, IList<GeometryData>> m_geoData;

        #endregion

        #region constructor
        public SharedSymbolData(string symbolUniqueId)
        {
            m_symbolUniqueId = symbolUniqueId;
            m_geoData = new Dictionary<int, IList<GeometryData>>();
        }
        #endregion

        #region interface methods
        /// <summary>
        /// The list for a material is created on first use. Repeated or duplicate entries are
        /// appended in the order they arrive.
        /// </summary>
        public void AddGeometryData(int materialId, GeometryData meshData)
        {
           if( ! m_geoData.ContainsKey(materialId) )
                m_geoData[materialId] = new List<GeometryData>();

           m_geoData[materialId].Add(meshData);
        }

        /// <summary>
        /// Symbol geometry data, keyed by material id.
        /// </summary>
        public IDictionary<int, IList<GeometryData>> GeoData { get { return m_geoData; } }
        #endregion

        #region IDisposable Support
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_geoData != null)
                {
                    // Only the dictionary is emptied; the GeometryData entries it held are not
                    // disposed here.
                    m_geoData.Clear();
                    (m_geoData as IDisposable)?.Dispose();
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
