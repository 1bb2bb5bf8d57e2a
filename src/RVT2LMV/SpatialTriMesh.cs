/*
 * Holds a triangle mesh as public lists of XYZ vertices and Int3 facets, which callers fill, reset
 * and check.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using ExtractorToolkitInterop;

namespace RVT2LMV
{
    public class SpatialTriMesh
    {
        public IList<XYZ> vertices;
        public IList<Int3> facets;
        public SpatialTriMesh()
        {
            vertices = new List<XYZ>();
            facets = new List<Int3>();
        }

        public void DismissMeshInformation()
        {
            vertices = new List<XYZ>();
            facets = new List<Int3>();
        }

        public bool IsValid()
        {
            // Being valid needs at least three vertices and one facet; the facet indices are not
            // checked against the vertex count.
            return (null != vertices && null != facets && vertices.Count > 2 && facets.Count > 0);
        }


    }
}
