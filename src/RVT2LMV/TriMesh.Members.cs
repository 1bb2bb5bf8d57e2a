using System.Collections.Generic;
using Autodesk.Revit.DB;
using ExtractorToolkitInterop;

namespace RVT2LMV
{
    public partial class TriMesh
    {
        /// <summary>
        /// Appends one node: its points, one normal and one uv per point, and its facets offset by
        /// the vertices already held.
        /// </summary>
        private void AddMeshInformation(TriMeshNode node)
        {
            int offset = vertices.Count;
            int count = node.points.Count;

            foreach (XYZ point in node.points)
                vertices.Add(new Double3(point.X, point.Y, point.Z));

            foreach (XYZ normal in PointNormals(node))
                normals.Add(new Double3(normal.X, normal.Y, normal.Z));

            // A node without one uv per point gets (0,0), so the lists stay aligned with the vertices.
            bool hasUvs = node.uvs != null && node.uvs.Count == count;
            for (int i = 0; i < count; i++)
                uvs.Add(hasUvs ? new ExtractorToolkitInterop.UV(node.uvs[i].U, node.uvs[i].V) : new ExtractorToolkitInterop.UV(0.0, 0.0));

            foreach (PolymeshFacet facet in node.facets)
                facets.Add(new Int3(facet.V1 + offset, facet.V2 + offset, facet.V3 + offset));
        }

        /// <summary>
        /// One normal per point, from the node's distribution: as given at each point, the one normal
        /// of the face repeated, or the normals of the facets around a point averaged. Normals that do
        /// not match their distribution are taken from the facets' own orientation.
        /// </summary>
        private static IList<XYZ> PointNormals(TriMeshNode node)
        {
            int count = node.points.Count;
            IList<XYZ> given = node.normals ?? new List<XYZ>();
            var result = new List<XYZ>(count);

            if (node.distributionOfNormals == DistributionOfNormals.AtEachPoint && given.Count == count)
                return given;

            if (node.distributionOfNormals == DistributionOfNormals.OnePerFace && given.Count > 0)
            {
                for (int i = 0; i < count; i++)
                    result.Add(given[0]);
                return result;
            }

            var sums = new XYZ[count];
            for (int i = 0; i < count; i++)
                sums[i] = XYZ.Zero;
            bool facetNormalsGiven = node.distributionOfNormals == DistributionOfNormals.OnEachFacet && given.Count == node.facets.Count;
            for (int f = 0; f < node.facets.Count; f++)
            {
                PolymeshFacet facet = node.facets[f];
                XYZ normal = facetNormalsGiven ? given[f]
                    : (node.points[facet.V2] - node.points[facet.V1]).CrossProduct(node.points[facet.V3] - node.points[facet.V1]);
                sums[facet.V1] += normal;
                sums[facet.V2] += normal;
                sums[facet.V3] += normal;
            }

            foreach (XYZ sum in sums)
                result.Add(sum.GetLength() > 1e-12 ? sum.Normalize() : XYZ.BasisZ);
            return result;
        }
    }
}
