/*
 * Holds a geometry's name and a pair of Float3 values, both set once in the constructor and then
 * exposed only through read-only properties.
 */
using System;
using System.Collections.Generic;
using ExtractorToolkitInterop;

namespace RVT2LMV
{
    public class GeometryData
    {
        private String m_geoName;
        /// <summary>
        /// Stored exactly as given; the constructor does not check which Float3 is the Key and
        /// which is the Value.
        /// </summary>
        private KeyValuePair<Float3, Float3> m_boundingbox;
        public GeometryData(string name, KeyValuePair<Float3, Float3> boundingbox)
        {
            m_geoName = name;
            m_boundingbox = boundingbox;
        }
        public string Name
        {
            get
            {
                return m_geoName;
            }
        }
        public KeyValuePair<Float3, Float3> BoundingBox
        {
            get
            {
                return m_boundingbox;
            }
        }

    }
}
