using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Autodesk.ExtractorUtility.Log;
using Autodesk.Revit.DB;
using autodesk.cloudplatform.package;
using ExtractorToolkitInterop;
using Utility;
using math = autodesk.cloudplatform.core.math;
using UTF8String = autodesk.cloudplatform.core.@string.UTF8String;

namespace RVT2LMV
{
    public partial class RevitExporter
    {
        // The kinds of child that AddNamedChild adds: a tree node, or a reference to a geometry of
        // the package by its name.
        private const uint TreeNodeChild = 0;
        private const uint GeometryChild = 1;

        // Node, string and vector handles are 8-byte blocks; the natives keep their state behind them.
        private const ulong HandleSize = 8;

        public unsafe RevitExporter(string packagePath, DbManager dbManager)
        {
            m_dbManager = dbManager;
            m_rootDir = packagePath;
            m_messages = new List<GeometryNodeMessage>();
            m_linkedDocs = new Stack<Document>();
            m_links = new Stack<RevitLinkInstance>();
            m_symbols = new Dictionary<string, SharedSymbolData>();
            m_symbolGeometry = new Dictionary<string, SymbolGeometry>();
            m_buildingshell = new List<string>();
            m_sceneBboxMin = new Float3(float.MaxValue, float.MaxValue, float.MaxValue);
            m_sceneBboxMax = new Float3(float.MinValue, float.MinValue, float.MinValue);

            m_package = (Package*)Module1.AllocateBlock(HandleSize);
            UTF8String* path = Module1.NewUtf8String(packagePath);
            Package* opened = Module1.OpenPackage(m_package, path, null);
            Module1.FreeUtf8String(path);
            if (opened == null)
            {
                Module1.delete(m_package, HandleSize);
                m_package = null;
                throw new ArgumentException($"Can't open the package at \"{packagePath}\".", nameof(packagePath));
            }
        }

        public unsafe void Export(Document doc, ElementId viewId, string rvtInputPath, string packagePath, View3DInformation viewInformation, int packSize, bool isUseSimpleMaterials, List<string> buildingshell)
        {
            if (m_package == null)
                throw new InvalidOperationException("The package is closed.");

            m_doc = doc;
            m_view = doc.GetElement(viewId) as View3D;
            if (m_view == null)
                throw new ArgumentException($"Element {viewId.IntegerValue} is not a 3D view.", nameof(viewId));
            Log.InfoFormat("Exporting view {0} of {1} into {2}", viewId.IntegerValue, rvtInputPath, packagePath);

            m_buildingshell = buildingshell ?? new List<string>();
            m_isMasterView = viewInformation != null && viewInformation.IsMasterView;
            // The view id handle holds the view's UniqueId as a NUL-terminated UTF-8 string.
            byte[] viewUniqueId = Module1.Utf8(m_view.UniqueId);
            var chars = (byte*)Module1.AllocateBlock((ulong)viewUniqueId.Length);
            Marshal.Copy(viewUniqueId, 0, (IntPtr)chars, viewUniqueId.Length);
            m_viewId = (std.ViewIdHandle*)Module1.AllocateBlock(HandleSize);
            *(byte**)m_viewId = chars;

            m_isSectionBoxEnabled = m_view.IsSectionBoxActive;
            if (m_isSectionBoxEnabled)
                m_sectionBox = m_view.GetSectionBox();

            m_nodeStacks = (std.NodeStackList*)Module1.AllocateBlock(HandleSize);
            m_treeRoot = (InstanceTreeNode*)Module1.AllocateBlock(HandleSize);
            Module1.WriteInstanceNode(Module1.OpenInstanceTreeWriter(m_package), m_treeRoot);
            m_nextNode = m_treeRoot;

            // packSize is how many geometries one pack holds before the next starts.
            Module1.SetGeometryCount(Module1.OpenGeometryWriter(m_package), packSize > 0 ? (ulong)packSize : 0UL);

            m_matManager = new MaterialManager(m_package, m_rootDir);
            m_matManager.setIsUsingSimpleMaterials(isUseSimpleMaterials);
            m_matManager.Initialize(doc, m_view);

            using (CustomExporter exporter = new CustomExporter(doc, this))
            {
                // Curves are drawn too; an element that fails is reported and the export goes on.
                exporter.IncludeGeometricObjects = true;
                exporter.ShouldStopOnError = false;
                exporter.Export(m_view);
            }

            WriteCamera();
            WriteMetadata();

            Module1.ClosePackage(m_package);
            Module1.delete(m_package, HandleSize);
            m_package = null;
        }

        /// <summary>
        /// Frees what the constructor and Export opened; a second call finds nothing left to free.
        /// </summary>
        private unsafe void ReleaseUnmanaged()
        {
            m_matManager?.Dispose();
            m_matManager = null;

            if (m_package != null)
            {
                Module1.ClosePackage(m_package);
                Module1.delete(m_package, HandleSize);
                m_package = null;
            }

            if (m_nodeStacks != null)
            {
                Module1.ClearNodeStack((std.NodeStackHandle*)m_nodeStacks);
                Module1.delete(m_nodeStacks, HandleSize);
                m_nodeStacks = null;
            }

            // The tree's nodes belong to the package; only the root's handle is the exporter's.
            if (m_treeRoot != null)
            {
                Module1.delete(m_treeRoot, HandleSize);
                m_treeRoot = null;
            }
            m_nextNode = null;

            if (m_viewId != null)
            {
                Module1.delete(*(void**)m_viewId);
                Module1.delete(m_viewId, HandleSize);
                m_viewId = null;
            }
        }

        private unsafe void WriteInstanceGeometryIntoLMV(Element elem, InstanceGeometry instanceGeometry)
        {
            // Elements go under the node on top of the stack (the view's or a link's); after the view
            // has ended, under the node that Finish chose.
            InstanceTreeNode** top = Module1.PeekNodeStack((std.NodeStackHandle*)m_nodeStacks);
            if (top != null)
                m_nextNode = *top;

            WriteInstanceNode(m_nextNode, elem, instanceGeometry, ToModel(null), true);
        }

        /// <summary>
        /// The coordinates of a linked document reach the model through its link instances on
        /// m_links, outermost first; a link instance's own box is in its host's, so it is skipped.
        /// </summary>
        private Transform ToModel(Element skipped)
        {
            Transform toModel = Transform.Identity;
            foreach (RevitLinkInstance link in m_links.Reverse())
            {
                if (link != skipped)
                    toModel = toModel.Multiply(link.GetTotalTransform());
            }
            return toModel;
        }

        /// <summary>
        /// Writes one instance as a node under parent, then its sub-instances under it. A sub-instance
        /// with nothing of its own to draw and no transform gets no node: its sub-instances go straight
        /// under parent.
        /// </summary>
        private unsafe void WriteInstanceNode(InstanceTreeNode* parent, Element elem, InstanceGeometry instance, Transform toModel, bool isElement)
        {
            bool hasTransform = instance.Transform != null && !instance.Transform.IsIdentity;
            if (!isElement && !instance.IsValid() && !hasTransform)
            {
                foreach (InstanceGeometry sub in instance.SubInstances)
                {
                    if (InstanceGeometry.IsValid(sub))
                        WriteInstanceNode(parent, elem, sub, toModel, false);
                }
                return;
            }

            var node = (InstanceTreeNode*)Module1.AllocateBlock(HandleSize);
            try
            {
                string name = isElement ? $"{elem.Name} [{elem.Id.IntegerValue}]" : instance.ElementId.ToString();
                if (!AddChild(parent, name, TreeNodeChild, node))
                    throw new InvalidOperationException($"Can't add the node of element {elem.Id.IntegerValue}.");

                if (hasTransform)
                {
                    SetNodeTransform(node, instance.Transform);
                    toModel = toModel.Multiply(instance.Transform);
                }

                if (isElement)
                    LinkGNodeToPropertyDb(elem, node);

                WriteInstanceGeometries(node, instance, toModel);

                foreach (InstanceGeometry sub in instance.SubInstances)
                {
                    if (InstanceGeometry.IsValid(sub))
                        WriteInstanceNode(node, elem, sub, toModel, false);
                }
            }
            finally
            {
                // The node's state belongs to its parent now; the handle is no longer needed.
                Module1.delete(node, HandleSize);
            }
        }

        /// <summary>
        /// Writes the meshes (one per material), polylines and room mesh of an instance, and refers
        /// the node to them. An instance of a symbol whose geometry an earlier instance wrote (same
        /// materials, same boxes in the symbol's coordinates) refers to that geometry instead; an
        /// element cut by the section box shares nothing.
        /// </summary>
        private unsafe void WriteInstanceGeometries(InstanceTreeNode* node, InstanceGeometry instance, Transform toModel)
        {
            var entries = new Dictionary<int, IList<GeometryData>>();
            foreach (KeyValuePair<uint, TriMesh> pair in instance.Geometry)
            {
                if (pair.Value.IsValid())
                    AddEntry(entries, (int)pair.Key, new GeometryData($"{instance.InstanceId}_m{pair.Key}", BoxOf(pair.Value.GetVertices().Select(v => new XYZ(v.Get(0), v.Get(1), v.Get(2))))));
            }
            foreach (KeyValuePair<uint, IList<IList<XYZ>>> pair in instance.CurvesList)
            {
                for (int i = 0; i < pair.Value.Count; i++)
                {
                    if (pair.Value[i].Count > 1)
                        AddEntry(entries, (int)pair.Key, new GeometryData($"{instance.InstanceId}_c{pair.Key}_{i}", BoxOf(pair.Value[i])));
                }
            }

            string symbolKey = null;
            if (!string.IsNullOrEmpty(instance.SymbolUniqueId) && !m_isCurrentElementCutBySectionBox)
                symbolKey = $"{GetCurrentDocument().PathName}|{instance.SymbolUniqueId}";

            SharedSymbolData shared = null;
            var drawn = new List<GeometryData>();
            if (symbolKey != null && m_symbols.TryGetValue(symbolKey, out shared) && IsSameGeometry(shared.GeoData, entries))
            {
                drawn.AddRange(shared.GeoData.Values.SelectMany(list => list));
            }
            else
            {
                WriteGeometries(instance);
                drawn.AddRange(entries.Values.SelectMany(list => list));
                if (symbolKey != null && shared == null && entries.Count > 0)
                {
                    shared = new SharedSymbolData(symbolKey);
                    foreach (KeyValuePair<int, IList<GeometryData>> pair in entries)
                        foreach (GeometryData data in pair.Value)
                            shared.AddGeometryData(pair.Key, data);
                    m_symbols[symbolKey] = shared;
                }
            }

            if (instance.SpatialMesh != null && instance.SpatialMesh.IsValid())
            {
                string name = $"{instance.InstanceId}_room";
                IList<XYZ> points = instance.SpatialMesh.vertices;
                WriteMesh(name, (uint)m_matManager.defaultColorIndexFor3D, points.Select(p => new Double3(p.X, p.Y, p.Z)).ToList(), null, null, instance.SpatialMesh.facets);
                drawn.Add(new GeometryData(name, BoxOf(points)));
            }

            foreach (GeometryData data in drawn)
            {
                AddChild(node, data.Name, GeometryChild, null);
                KeyValuePair<Float3, Float3> box = TransformBox(data.BoundingBox, toModel);
                ExtendBy(box.Key, box.Value);
            }
        }

        private unsafe void WriteGeometries(InstanceGeometry instance)
        {
            foreach (KeyValuePair<uint, TriMesh> pair in instance.Geometry)
            {
                if (!pair.Value.IsValid())
                    continue;
                TriMesh mesh = pair.Value;
                WriteMesh($"{instance.InstanceId}_m{pair.Key}", pair.Key, mesh.GetVertices(), mesh.GetNormals(), mesh.GetUvs(), mesh.GetFacets());
            }

            GeometryWriterStream* writer = Module1.OpenGeometryWriter(m_package);
            foreach (KeyValuePair<uint, IList<IList<XYZ>>> pair in instance.CurvesList)
            {
                for (int i = 0; i < pair.Value.Count; i++)
                {
                    IList<XYZ> points = pair.Value[i];
                    if (points.Count < 2)
                        continue;
                    fixed (byte* name = Module1.Utf8($"{instance.InstanceId}_c{pair.Key}_{i}"))
                    {
                        bool written = Module1.WriteGeometryMesh(writer, (sbyte*)name, pair.Key, (uint)points.Count, false, false, true);
                        foreach (XYZ p in points)
                            written &= Module1.WriteVertex(writer, (float)p.X, (float)p.Y, (float)p.Z);
                        if (!written)
                            throw new InvalidOperationException($"Can't write polyline {i} of instance {instance.InstanceId}.");
                    }
                }
            }
        }

        private unsafe void WriteMesh(string name, uint material, IList<Double3> vertices, IList<Double3> normals, IList<ExtractorToolkitInterop.UV> uvs, IList<Int3> facets)
        {
            GeometryWriterStream* writer = Module1.OpenGeometryWriter(m_package);
            bool hasNormals = normals != null && normals.Count == vertices.Count;
            bool hasUvs = uvs != null && uvs.Count == vertices.Count;
            fixed (byte* pName = Module1.Utf8(name))
            {
                bool written = Module1.WriteGeometryMesh(writer, (sbyte*)pName, material, (uint)vertices.Count, hasNormals, hasUvs, false);
                foreach (Double3 v in vertices)
                    written &= Module1.WriteVertex(writer, (float)v.Get(0), (float)v.Get(1), (float)v.Get(2));
                if (hasNormals)
                {
                    foreach (Double3 n in normals)
                        written &= Module1.WriteNormal(writer, (float)n.Get(0), (float)n.Get(1), (float)n.Get(2));
                }
                if (hasUvs)
                {
                    for (int i = 0; i < uvs.Count; i++)
                        written &= Module1.WriteIndexedVertex(writer, (float)uvs[i].U, (float)uvs[i].V, (uint)i);
                }
                foreach (Int3 f in facets)
                    written &= Module1.WriteTriangle(writer, (uint)f.Get(0), (uint)f.Get(1), (uint)f.Get(2));
                if (!written)
                    throw new InvalidOperationException($"Can't write mesh {name}.");
            }
        }

        private static void AddEntry(IDictionary<int, IList<GeometryData>> entries, int material, GeometryData data)
        {
            if (!entries.ContainsKey(material))
                entries[material] = new List<GeometryData>();
            entries[material].Add(data);
        }

        /// <summary>
        /// Whether the geometry an instance would write matches a symbol's shared geometry: the same
        /// materials, and per material as many pieces with the same boxes.
        /// </summary>
        private static bool IsSameGeometry(IDictionary<int, IList<GeometryData>> shared, IDictionary<int, IList<GeometryData>> entries)
        {
            if (shared.Count != entries.Count)
                return false;
            foreach (KeyValuePair<int, IList<GeometryData>> pair in entries)
            {
                if (!shared.TryGetValue(pair.Key, out IList<GeometryData> known) || known.Count != pair.Value.Count)
                    return false;
                for (int i = 0; i < known.Count; i++)
                {
                    for (int axis = 0; axis < 3; axis++)
                    {
                        if (Math.Abs(known[i].BoundingBox.Key.Get(axis) - pair.Value[i].BoundingBox.Key.Get(axis)) > 1e-5 ||
                            Math.Abs(known[i].BoundingBox.Value.Get(axis) - pair.Value[i].BoundingBox.Value.Get(axis)) > 1e-5)
                            return false;
                    }
                }
            }
            return true;
        }

        private static KeyValuePair<Float3, Float3> BoxOf(IEnumerable<XYZ> points)
        {
            double[] min = { double.MaxValue, double.MaxValue, double.MaxValue };
            double[] max = { double.MinValue, double.MinValue, double.MinValue };
            foreach (XYZ p in points)
            {
                for (int axis = 0; axis < 3; axis++)
                {
                    min[axis] = Math.Min(min[axis], p[axis]);
                    max[axis] = Math.Max(max[axis], p[axis]);
                }
            }
            return new KeyValuePair<Float3, Float3>(new Float3((float)min[0], (float)min[1], (float)min[2]), new Float3((float)max[0], (float)max[1], (float)max[2]));
        }

        /// <summary>
        /// The box in model coordinates that holds the eight corners of the given box mapped through
        /// the transform.
        /// </summary>
        private static KeyValuePair<Float3, Float3> TransformBox(KeyValuePair<Float3, Float3> box, Transform transform)
        {
            Float3 min = box.Key, max = box.Value;
            return BoxOf(Corners(new XYZ(min.Get(0), min.Get(1), min.Get(2)), new XYZ(max.Get(0), max.Get(1), max.Get(2)), transform));
        }

        /// <summary>
        /// The eight corners of the box from min to max, mapped through the transform; corner i takes
        /// max on X, Y and Z where bit 0, 1 and 2 of i is set.
        /// </summary>
        private static XYZ[] Corners(XYZ min, XYZ max, Transform transform)
        {
            var corners = new XYZ[8];
            for (int i = 0; i < 8; i++)
            {
                corners[i] = transform.OfPoint(new XYZ(
                    (i & 1) == 0 ? min.X : max.X,
                    (i & 2) == 0 ? min.Y : max.Y,
                    (i & 4) == 0 ? min.Z : max.Z));
            }
            return corners;
        }

        private unsafe void SetNodeTransform(InstanceTreeNode* node, Transform transform)
        {
            var matrix = (math.AffineMatrix*)Module1.AllocateBlock(HandleSize);
            try
            {
                Module1.CreateAffineTransform(matrix,
                    (float)transform.BasisX.X, (float)transform.BasisX.Y, (float)transform.BasisX.Z,
                    (float)transform.BasisY.X, (float)transform.BasisY.Y, (float)transform.BasisY.Z,
                    (float)transform.BasisZ.X, (float)transform.BasisZ.Y, (float)transform.BasisZ.Z);
                Module1.TranslateMatrix((math.Vector3*)matrix, (float)transform.Origin.X, (float)transform.Origin.Y, (float)transform.Origin.Z);
                Module1.SetNodeTransform(node, (math.IAffineTransform*)matrix);
            }
            finally
            {
                Module1.ReleaseMatrix((math.Vector3*)matrix);
                Module1.delete(matrix, HandleSize);
            }
        }

        private static unsafe bool AddChild(InstanceTreeNode* parent, string name, uint kind, InstanceTreeNode* child)
        {
            fixed (byte* pName = Module1.Utf8(name))
            {
                return Module1.AddNamedChild(parent, (sbyte*)pName, kind, child);
            }
        }

        /// <summary>
        /// Whether the element's box crosses a face of the section box: an edge of one box passes
        /// through a face of the other, or the element's box holds the section box whole.
        /// </summary>
        private bool IsBoundingBoxIntersectWithSectionBox(BoundingBoxXYZ boundingBox)
        {
            if (m_sectionBox == null || boundingBox == null)
                return false;

            // The section box is in the model's coordinates, a linked element's box in its document's.
            boundingBox.Transform = ToModel(m_currElem).Multiply(boundingBox.Transform);

            if (IsEdgeThroughFace(boundingBox, m_sectionBox) || IsEdgeThroughFace(m_sectionBox, boundingBox))
                return true;

            // No boundary crosses the other: the boxes are apart or one holds the other, and the
            // element's box holds the section box when it holds one of its corners.
            return IsPointInBox(boundingBox, m_sectionBox.Transform.OfPoint(m_sectionBox.get_Bounds(0)));
        }

        /// <summary>
        /// Whether one of the twelve edges of edgeBox meets a face of faceBox inside that face.
        /// </summary>
        private static bool IsEdgeThroughFace(BoundingBoxXYZ edgeBox, BoundingBoxXYZ faceBox)
        {
            XYZ[] corners = Corners(edgeBox.get_Bounds(0), edgeBox.get_Bounds(1), edgeBox.Transform);

            for (int dim = 0; dim < 3; dim++)
            {
                for (int idx = 0; idx < 2; idx++)
                {
                    Plane plane = Module1.GetBoxPlane(faceBox, dim, idx);
                    for (int i = 0; i < 8; i++)
                    {
                        for (int bit = 1; bit < 8; bit <<= 1)
                        {
                            // Each edge joins two corners that differ in one bit; it is taken once.
                            if ((i & bit) != 0 || corners[i].DistanceTo(corners[i | bit]) < 1e-9)
                                continue;
                            XYZ hit = Module1.IntersectPlaneLine(plane, Line.CreateBound(corners[i], corners[i | bit]));
                            if (hit != null && IsPointInBox(faceBox, hit, dim))
                                return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Whether the point lies within the box on every axis but skippedAxis: for a point of a
        /// face's plane (skippedAxis the face's axis), whether it lies inside the face.
        /// </summary>
        private static bool IsPointInBox(BoundingBoxXYZ box, XYZ point, int skippedAxis = -1)
        {
            XYZ local = box.Transform.Inverse.OfPoint(point);
            XYZ min = box.get_Bounds(0);
            XYZ max = box.get_Bounds(1);
            for (int axis = 0; axis < 3; axis++)
            {
                if (axis != skippedAxis && (local[axis] < min[axis] - 1e-9 || local[axis] > max[axis] + 1e-9))
                    return false;
            }
            return true;
        }

        private unsafe void WriteCamera()
        {
            if (m_camera == null)
                return;

            var camera = (CameraDefinition*)Module1.AllocateBlock(HandleSize);
            var position = (math.Point3f*)Module1.AllocateBlock(HandleSize);
            var target = (math.Point3f*)Module1.AllocateBlock(HandleSize);
            var bounds = (math.Box3f*)Module1.AllocateBlock(HandleSize);
            try
            {
                Module1.SetCameraProjection(camera, m_camera.IsPerspective ? ICameraDefinition.Projection.Perspective : ICameraDefinition.Projection.Orthographic);
                Float3 eye = m_camera.CameraPosition;
                Float3 forward = m_camera.ForwardDirection;
                float distance = m_camera.TargetDistance;
                Module1.SetPointValues(position, eye.Get(0), eye.Get(1), eye.Get(2));
                Module1.SetCameraPosition(camera, position);
                Module1.SetPointValues(target, eye.Get(0) + forward.Get(0) * distance, eye.Get(1) + forward.Get(1) * distance, eye.Get(2) + forward.Get(2) * distance);
                Module1.SetCameraTarget(camera, target);
                Module1.SetCameraFieldOfView(camera, m_camera.FOV);
                // The viewed box: width and height from the view's extents, depth to the target.
                Module1.SetBoxExtents(bounds, m_camera.OrthoHeight * m_camera.AspectRatio, m_camera.OrthoHeight, distance);
                Module1.SetCameraBounds(camera, bounds);

                uint index;
                if (!Module1.WriteCameraDefinition(Module1.OpenCameraWriter(m_package), camera, &index))
                    Log.Warn("Can't write the camera of the view.");
            }
            finally
            {
                Module1.ReleaseBox(bounds);
                Module1.ReleasePoint(target);
                Module1.ReleasePoint(position);
                Module1.ReleaseCamera(camera);
                Module1.delete(bounds, HandleSize);
                Module1.delete(target, HandleSize);
                Module1.delete(position, HandleSize);
                Module1.delete(camera, HandleSize);
            }
        }

        private unsafe void WriteMetadata()
        {
            Metadata* metadata = Module1.GetPackageMetadata(m_package);
            if (m_isSceneBboxInitialized)
            {
                var min = (math.Point3d*)Module1.AllocateBlock(HandleSize);
                var max = (math.Point3d*)Module1.AllocateBlock(HandleSize);
                Module1.SetVectorValues(min, m_sceneBboxMin.Get(0), m_sceneBboxMin.Get(1), m_sceneBboxMin.Get(2));
                Module1.SetVectorValues(max, m_sceneBboxMax.Get(0), m_sceneBboxMax.Get(1), m_sceneBboxMax.Get(2));
                Module1.SetMetadataRange(metadata, min, max);
                Module1.ReleaseVector(max);
                Module1.ReleaseVector(min);
                Module1.delete(max, HandleSize);
                Module1.delete(min, HandleSize);
            }

            // Lengths are in the host's internal unit, the foot.
            UTF8String* unit = Module1.NewUtf8String("ft");
            Module1.SetMetadataUnit(metadata, unit);
            Module1.FreeUtf8String(unit);
        }

        public virtual unsafe void Finish()
        {
            using (var at = new AccumulativeLogTimer.Accumulator("RVT2LMV::RevitExporter::Finish"))
            {
                // Rooms and spaces are not drawn by the view: they go beside the view's node, under
                // the root.
                m_nextNode = m_treeRoot;
                ExportSpatialElements(m_view);

                if (null != m_dbManager)
                    m_dbManager.CommitTransaction();

                foreach (GeometryNodeMessage message in m_messages)
                    Log.WarnFormat("Element {0}: {1}", message.NodeId, message.Message);

                if (!Module1.FlushGeometry(Module1.OpenGeometryWriter(m_package)))
                    Log.Error("Can't write the last geometry pack.");

                Log.Info("Finish exporting geometry.");
            }
        }

        public virtual unsafe RenderNodeAction OnViewBegin(ViewNode node)
        {
            using (var at = new AccumulativeLogTimer.Accumulator("RVT2LMV::RevitExporter::OnViewBegin"))
            {
                var viewNode = (InstanceTreeNode*)Module1.AllocateBlock(HandleSize);
                if (!AddChild(m_treeRoot, m_view.Name, TreeNodeChild, viewNode))
                {
                    Module1.delete(viewNode, HandleSize);
                    throw new InvalidOperationException("Can't add the node of the view.");
                }
                Module1.PushNodeStack((std.NodeStackHandle*)m_nodeStacks, viewNode);
                m_nextNode = viewNode;

                AddCamera(node);
                Log.DebugFormat("RVT2LMV::RevitExporter::OnViewBegin {0}", m_view.Id.IntegerValue);
            }

            return RenderNodeAction.Proceed;
        }

        public virtual unsafe RenderNodeAction OnLinkBegin(LinkNode node)
        {
            using (var at = new AccumulativeLogTimer.Accumulator("RVT2LMV::RevitExporter::OnLinkBegin"))
            {
                // The link instance was pushed by OnElementBegin; its node goes under the current top.
                RevitLinkInstance link = m_links.Peek();
                Document linkDoc = node.GetDocument();

                var linkNode = (InstanceTreeNode*)Module1.AllocateBlock(HandleSize);
                if (!AddChild(*Module1.PeekNodeStack((std.NodeStackHandle*)m_nodeStacks), $"{link.Name} [{link.Id.IntegerValue}]", TreeNodeChild, linkNode))
                {
                    Module1.delete(linkNode, HandleSize);
                    throw new InvalidOperationException($"Can't add the node of link {link.Id.IntegerValue}.");
                }
                Transform transform = link.GetTotalTransform();
                if (transform != null && !transform.IsIdentity)
                    SetNodeTransform(linkNode, transform);

                Module1.PushNodeStack((std.NodeStackHandle*)m_nodeStacks, linkNode);
                m_nextNode = linkNode;
                m_linkedDocs.Push(linkDoc);
                Log.DebugFormat("RVT2LMV::RevitExporter::OnLinkBegin of document {0}", linkDoc.PathName);
            }

            return RenderNodeAction.Proceed;
        }
    }
}
