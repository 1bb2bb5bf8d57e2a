/*
 * Collects the exported geometry of one element instance: triangle meshes and curve point lists
 * grouped by material index, an optional tessellated spatial-element mesh, a transform, and a tree
 * of child instances. AppendMesh merges polymesh nodes of the same material into one TriMesh, and
 * AddCurvePntsList gathers curves. Children are attached with AddSubInstance, whose element id
 * must equal the child's position, and they link back through Parent. The static IsValid walks
 * this tree to decide whether anything in it holds geometry. Dispose clears the collections and
 * resets both ids to the invalid id.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using System.Collections;
using Autodesk.Revit.DB.Visual;
using System.Linq;
using ExtractorToolkitInterop;

namespace RVT2LMV
{
    public class InstanceGeometry : IDisposable
    {
        private UInt32 m_instanceId = 0;
        private int m_elementId;
        private int m_symbolId;
        private string m_uniqueId = null;
        private string m_symUniqueId = null;
        private Transform m_transform;

        //Geometry is a dictionary in order to keep track of materials 
        //associated to the geometries
        private IDictionary<uint, TriMesh> m_geometry;
        /// <summary>
        /// Per material id, a list of polylines, each an ordered list of points added by
        /// AddCurvePntsList.
        /// </summary>
        private IDictionary<uint, IList<IList<XYZ>>> m_curvePntsList;
        /// <summary>
        /// Set on the child by AddSubInstance; null for a root instance.
        /// </summary>
        private InstanceGeometry m_parentGeometry;
        private IList<InstanceGeometry> m_subGeometries;
        /// <summary>
        /// Null until AddSpatialElement tessellates a solid; every spatial element added to this
        /// instance goes into this one mesh.
        /// </summary>
        private SpatialTriMesh m_SpatialMesh;

        /// <summary>
        /// The symbol id starts as the invalid id until SymbolId is set, and every collection
        /// starts empty rather than null, so the add methods need no null checks.
        /// </summary>
        public InstanceGeometry(int elementId)
        {
            m_elementId = elementId;
            m_symbolId = Autodesk.Revit.DB.ElementId.InvalidElementId.IntegerValue;
            m_transform = null;
            m_parentGeometry = null;
            // The id is taken once, at construction. InstanceId has no setter.
            m_instanceId = InstanceCounter.Instance().Up();
            m_geometry = new Dictionary<uint, TriMesh>();
            m_curvePntsList = new Dictionary<uint, IList<IList<XYZ>>>();
            m_subGeometries = new List<InstanceGeometry>();
        }

        /// <summary>
        /// Meshes and child instances are only removed from their collections: Dispose is not
        /// called on the TriMesh values or on the child InstanceGeometry objects. The link to the
        /// parent is dropped last.
        /// </summary>
        private void ReleaseResources()
        {
            if (null != m_geometry)
            {
                m_geometry.Clear();
                if (m_geometry is IDisposable)
                    (m_geometry as IDisposable).Dispose();
            }
            if (null != m_curvePntsList)
            {
                m_curvePntsList.Clear();
                if (m_curvePntsList is IDisposable)
                    (m_curvePntsList as IDisposable).Dispose();
            }
            // Both ids become the invalid element id, so a disposed instance reads as one with no
            // element and no symbol.
            m_symbolId = m_elementId = Autodesk.Revit.DB.ElementId.InvalidElementId.IntegerValue;

            m_transform?.Dispose();

            if (null != m_subGeometries)
            {
                m_subGeometries.Clear();
                if (m_subGeometries is IDisposable)
                    (m_subGeometries as IDisposable).Dispose();
            }
            if (m_SpatialMesh is IDisposable)
                (m_SpatialMesh as IDisposable).Dispose();
            m_parentGeometry = null;
        }

        public UInt32 InstanceId
        {
            get
            {
                return m_instanceId;
            }
        }

        public int ElementId
        {
            get
            {
                return m_elementId;
            }
            set
            {
                m_elementId = value;
            }
        }

        public int SymbolId
        {
            get
            {
                return m_symbolId;
            }
            set
            {
                m_symbolId = value;
            }
        }

        public string UniqueId
        {
            get
            {
                return m_uniqueId;
            }
            set
            {
                // Hyphens are stripped, so "ab-12-cd" is stored as "ab12cd"; a null value throws
                // here because Replace is called on it.
                m_uniqueId = value.Replace("-", "");
            }
        }

        public string SymbolUniqueId
        {
            get
            {
                return m_symUniqueId;
            }
            // SymbolId must be set first: the suffix uses m_symbolId as it is at this moment, and
            // a later change to SymbolId does not update this key.
            set
            {
                // The symbol id is suffixed, so instances sharing a symbol share the key. For
                // example, "ab-12" of symbol 7 becomes "ab12_7".
                m_symUniqueId = string.Format("{0}_{1}", value.Replace("-", ""), m_symbolId.ToString());
            }
        }

        public Transform Transform
        {
            get
            {
                return m_transform;
            }
            set
            {
                m_transform = value;
            }
        }

        public InstanceGeometry Parent
        {
            get
            {
                return m_parentGeometry;
            }
            set
            {
                m_parentGeometry = value;
            }
        }

        public int SubInstanceCount
        {
            get
            {
                return (m_subGeometries.Count);
            }
        }

        public IDictionary<uint, TriMesh> Geometry
        {
            get
            {
                return m_geometry;
            }
            set
            {
                m_geometry = value;
            }
        }

        public IDictionary<uint, IList<IList<XYZ>>> CurvesList
        {
            get
            {
                return m_curvePntsList;
            }
            set
            {
                m_curvePntsList = value;
            }
        }

        public IList<InstanceGeometry> SubInstances
        {
            get
            {
                return m_subGeometries;
            }
        }

        public SpatialTriMesh SpatialMesh { get => m_SpatialMesh; }

        /// <summary>
        /// Nodes with the same material index are merged into one TriMesh, so each material appears
        /// once per instance however many polymesh nodes use it. The int index is cast to uint
        /// identically for the lookup and the insert.
        /// </summary>
        public void AppendMesh(int materailIndx, PolymeshTopology node)
        {
            if (m_geometry.ContainsKey((uint)materailIndx))
            {
                m_geometry[(uint)materailIndx].AppendMesh(node);
            }
            else
            {
                var trimesh = new TriMesh();
                trimesh.AppendMesh(node);
                m_geometry.Add((uint)materailIndx, trimesh);
            }
        }

        /// <summary>
        /// Children must be added in order: the first must have element id 0, the second 1, and so
        /// on. Otherwise ArgumentException is thrown before anything changes, so a child's element
        /// id always equals its index in SubInstances.
        /// </summary>
        public void AddSubInstance(InstanceGeometry subInstance)
        {
            if (subInstance.m_elementId != m_subGeometries.Count)
                throw new System.ArgumentException("subInstance");

            subInstance.m_parentGeometry = this;
            m_subGeometries.Add(subInstance);
        }

        /// <summary>
        /// True if this instance or any descendant, searched depth first, is valid; the loop stops
        /// at the first valid child. Example: a root with no geometry whose second child holds a
        /// valid mesh returns true.
        /// </summary>
        public static bool IsValid(InstanceGeometry instance)
        {
            bool subInstancesIsValid = false;

            foreach (var subInst in instance.m_subGeometries)
            {
                subInstancesIsValid = IsValid(subInst);
                if (subInstancesIsValid)
                    break;
            }


            return instance.IsValid() || subInstancesIsValid;
        }

        /// <summary>
        /// An instance with no meshes, no curves and no valid spatial mesh is invalid. Otherwise it
        /// is valid unless some TriMesh reports itself invalid; curves and the spatial mesh are not
        /// checked further, so an instance holding only a valid spatial mesh returns true.
        /// </summary>
        public bool IsValid()
        {
            if (m_geometry.Count<1 && m_curvePntsList.Count<1 && m_SpatialMesh?.IsValid() != true )
                return (false);

            foreach (var primitive in m_geometry.Values)
            {
                if (!primitive.IsValid())
                    return (false);
            }

            return (true);
        }

        public void AddCurvePntsList(uint matId, IList<XYZ> pntsList)
        {
            if (!m_curvePntsList.ContainsKey(matId))
                m_curvePntsList[matId] = new List<IList<XYZ>>();

            m_curvePntsList[matId].Add(pntsList);
        }

        /// <summary>
        /// Returns without adding anything when spatial is null, when its geometry cannot be
        /// calculated, when it yields no solid, or when tessellation gives no valid result.
        /// </summary>
        public void AddSpatialElement(SpatialElement spatial)
        {
            if (null == spatial)
                return;

            SpatialElementGeometryCalculator calculator = new SpatialElementGeometryCalculator(spatial.Document);

            if (SpatialElementGeometryCalculator.CanCalculateGeometry(spatial))
            {
                var geoElem = calculator.CalculateSpatialElementGeometry(spatial);
                Solid solid = geoElem.GetGeometry();
                if (solid != null)
                {
                    // Default controls are used, so tessellation density follows the defaults of
                    // the Revit API.
                    SolidOrShellTessellationControls stc = new SolidOrShellTessellationControls();

                    // tessellate
                    TriangulatedSolidOrShell tsos = SolidUtils.TessellateSolidOrShell(solid, stc);
                    if (null != tsos && tsos.IsValidObject)
                    {
                        // get the solid as one or more shell components
                        if (null == m_SpatialMesh)
                        {
                            m_SpatialMesh = new SpatialTriMesh();
                        }

                        int shellComponentOffset;
                        // Each shell component numbers its vertices from zero, so the count of
                        // vertices already in the mesh is added to every triangle index. Example:
                        // with 8 vertices stored, triangle (0,1,2) of the next component is stored
                        // as (8,9,10). This also keeps indices correct when several spatial
                        // elements are added.
                        for (int shellCmpntIndx = 0; shellCmpntIndx < tsos.ShellComponentCount; shellCmpntIndx++)
                        {
                            shellComponentOffset = m_SpatialMesh.vertices.Count;

                            TriangulatedShellComponent tsc = tsos.GetShellComponent(shellCmpntIndx);
                            for (int vertIndx = 0; vertIndx < tsc.VertexCount; vertIndx++)
                            {
                                m_SpatialMesh.vertices.Add(tsc.GetVertex(vertIndx));
                            }

                            for (int faceIndx = 0; faceIndx < tsc.TriangleCount; faceIndx++)
                            {
                                TriangleInShellComponent tIsC = tsc.GetTriangle(faceIndx);
                                var f = new Int3(tIsC.VertexIndex0 + shellComponentOffset, tIsC.VertexIndex1 + shellComponentOffset, tIsC.VertexIndex2 + shellComponentOffset);
                                m_SpatialMesh.facets.Add(f);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the disposing path releases anything; with no finalizer, Dispose(false) does
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                ReleaseResources();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
