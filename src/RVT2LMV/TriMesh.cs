using System.Collections.Generic;
using Autodesk.Revit.DB;
using ExtractorToolkitInterop;

namespace RVT2LMV
{
    /// <summary>
    /// A node in triangle mesh. 
    /// </summary>
    public class TriMeshNode
    {
        public IList<XYZ> points;
        public IList<PolymeshFacet> facets;
        public IList<Autodesk.Revit.DB.UV> uvs;
        public IList<XYZ> normals;
        public DistributionOfNormals distributionOfNormals;

        public TriMeshNode(IList<XYZ> points, IList<PolymeshFacet> facets, IList<Autodesk.Revit.DB.UV> uvs, IList<XYZ> normals, DistributionOfNormals distributionOfNormals)
        {
            this.points = points;
            this.facets = facets;
            this.uvs = uvs;
            this.normals = normals;
            this.distributionOfNormals = distributionOfNormals;
        }
    }

    /// <summary>
    /// Triangle mesh, supporting multiple sub-nodes of triangle meshes.
    /// </summary>
    public partial class TriMesh
    {
        IList<Double3> vertices;
        IList<Double3> normals;
        IList<ExtractorToolkitInterop.UV> uvs;
        IList<Int3> facets;

        List<TriMeshNode> triMeshNodes;
        bool meshInformationRead;

        /// <summary>
        /// The constructor of TriMesh node.
        /// </summary>
        public TriMesh()
        {
            vertices = new List<Double3>();
            normals = new List<Double3>();
            uvs = new List<ExtractorToolkitInterop.UV>();
            facets = new List<Int3>();
            triMeshNodes = new List<TriMeshNode>();
            meshInformationRead = false;
        }

        /// <summary>
        /// To determine whether the triangle mesh is valid
        /// </summary>
        /// <returns>true if the triangle mesh is valid, otherwise false</returns>
        public bool IsValid()
        {
            // Valid as soon as any one node has a facet; with no nodes it is invalid.
            foreach (TriMeshNode triMeshNode in triMeshNodes)
            {
                if (triMeshNode.facets.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Appends sub-node to this triangle mesh.
        /// </summary>
        public void AppendMesh(PolymeshTopology node)
        {
            // The topology arrays are read at append time and kept per node.
            triMeshNodes.Add(new TriMeshNode(node.GetPoints(), node.GetFacets(), node.GetUVs(), node.GetNormals(), node.DistributionOfNormals));
            // The new node would be missing from cached flattened data, so the cache is dropped
            // and rebuilt on the next read.
            DismissMeshInformation();
        }

        /// <summary>
        /// Remove mesh information, which will be recalculated later.
        /// </summary>
        public void DismissMeshInformation()
        {
            // New lists are created instead of cleared, so lists returned by earlier getters are
            // not altered.
            vertices = new List<Double3>();
            normals = new List<Double3>();
            uvs = new List<ExtractorToolkitInterop.UV>();
            facets = new List<Int3>();
            meshInformationRead = false;
        }

        /// <summary>
        /// Get the vertices of the triangle mesh.
        /// </summary>
        /// <returns>The vertices of the triangle mesh.</returns>
        public IList<Double3> GetVertices()
        {
            ReadMeshInformation();
            return vertices;
        }

        /// <summary>
        /// Get the normals of the triangle mesh.
        /// </summary>
        /// <returns>The normals of the triangle mesh.</returns>
        public IList<Double3> GetNormals()
        {
            ReadMeshInformation();
            return normals;
        }

        /// <summary>
        /// Get the uvs of the triangle mesh.
        /// </summary>
        /// <returns>The uvs of the triangle mesh.</returns>
        public IList<ExtractorToolkitInterop.UV> GetUvs()
        {
            ReadMeshInformation();
            return uvs;
        }

        /// <summary>
        /// Get the facets of the triangle mesh.
        /// </summary>
        /// <returns>The facets of the triangle mesh.</returns>
        public IList<Int3> GetFacets()
        {
            ReadMeshInformation();
            return facets;
        }


        /// <summary>
        /// Runs the flattening once per cache state; the flag stays set until
        /// DismissMeshInformation resets it.
        /// </summary>
        private void ReadMeshInformation()
        {
            if (!meshInformationRead)
            {
                // Nodes are added in append order, so facet indices depend on that order.
                foreach (TriMeshNode node in triMeshNodes)
                {
                    AddMeshInformation(node);
                }
                meshInformationRead = true;
            }
        }
    }
}
