// Stand-in for the CAD host API (custom export): plain data and real maths, not the host.
// The exporter replays the render nodes that the model builder put on each element.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Visual;

namespace Autodesk.Revit.DB
{
    public enum RenderNodeAction
    {
        Proceed,
        Skip
    }

    public enum DistributionOfNormals
    {
        AtEachPoint,
        OnEachFacet,
        OnePerFace
    }

    public interface IModelExportContext
    {
        bool Start();
        void Finish();
        bool IsCanceled();
        RenderNodeAction OnViewBegin(ViewNode node);
        void OnViewEnd(ElementId elementId);
        RenderNodeAction OnElementBegin(ElementId elementId);
        void OnElementEnd(ElementId elementId);
        RenderNodeAction OnInstanceBegin(InstanceNode node);
        void OnInstanceEnd(InstanceNode node);
        RenderNodeAction OnLinkBegin(LinkNode node);
        void OnLinkEnd(LinkNode node);
        RenderNodeAction OnFaceBegin(FaceNode node);
        void OnFaceEnd(FaceNode node);
        void OnLight(LightNode node);
        void OnRPC(RPCNode node);
        void OnMaterial(MaterialNode node);
        void OnPolymesh(PolymeshTopology node);
        RenderNodeAction OnCurve(CurveNode node);
        RenderNodeAction OnPolyline(PolylineNode node);
        RenderNodeAction OnPoint(PointNode node);
        void OnLineSegment(LineSegment segment);
        void OnPolylineSegments(PolylineSegments segments);
        void OnText(TextNode node);
    }

    public abstract class RenderNode
    {
    }

    public class CameraInfo
    {
        public CameraInfo(bool isPerspective, double targetDistance, double horizontalExtent, double verticalExtent)
        {
            IsPespective = isPerspective;
            TargetDistance = targetDistance;
            HorizontalExtent = horizontalExtent;
            VerticalExtent = verticalExtent;
        }

        public bool IsPespective { get; }
        public double TargetDistance { get; }
        public double HorizontalExtent { get; }
        public double VerticalExtent { get; }
    }

    public class ViewNode : RenderNode
    {
        private readonly CameraInfo m_cameraInfo;

        public ViewNode(CameraInfo cameraInfo)
        {
            m_cameraInfo = cameraInfo;
        }

        public CameraInfo GetCameraInfo() => m_cameraInfo;
    }

    // The stand-in sets no appearance override.
    public class MaterialNode : RenderNode
    {
        private Asset m_appearance;

        public MaterialNode(ElementId materialId)
        {
            MaterialId = materialId;
        }

        public ElementId MaterialId { get; }
        /// <summary>
        /// Grey unless set, and callers may assign it here, whereas Revit's MaterialNode only
        /// reports the colour of the material being rendered.
        /// </summary>
        public Color Color { get; set; } = new Color(128, 128, 128);
        public double Transparency { get; set; }
        public bool HasOverriddenAppearance => false;

        public Asset GetAppearance() => m_appearance;
        public Asset GetAppearanceOverride() => null;

        public void SetAppearance(Asset asset)
        {
            m_appearance = asset;
        }
    }

    public class PolymeshFacet
    {
        public PolymeshFacet(int v1, int v2, int v3)
        {
            V1 = v1;
            V2 = v2;
            V3 = v3;
        }

        public int V1 { get; }
        public int V2 { get; }
        public int V3 { get; }
    }

    public class PolymeshTopology : RenderNode
    {
        private readonly List<XYZ> m_points;
        private readonly List<PolymeshFacet> m_facets;
        private readonly List<UV> m_uvs;
        private readonly List<XYZ> m_normals;

        public PolymeshTopology(IEnumerable<XYZ> points, IEnumerable<PolymeshFacet> facets, IEnumerable<UV> uvs = null, IEnumerable<XYZ> normals = null,
            DistributionOfNormals distributionOfNormals = DistributionOfNormals.AtEachPoint)
        {
            m_points = new List<XYZ>(points);
            m_facets = new List<PolymeshFacet>(facets);
            m_uvs = new List<UV>(uvs ?? Enumerable.Empty<UV>());
            m_normals = new List<XYZ>(normals ?? Enumerable.Empty<XYZ>());
            DistributionOfNormals = distributionOfNormals;
        }

        public DistributionOfNormals DistributionOfNormals { get; }

        public IList<XYZ> GetPoints() => new List<XYZ>(m_points);
        public IList<PolymeshFacet> GetFacets() => new List<PolymeshFacet>(m_facets);
        public IList<UV> GetUVs() => new List<UV>(m_uvs);
        public IList<XYZ> GetNormals() => new List<XYZ>(m_normals);
    }

    public class CurveNode : RenderNode
    {
        private readonly Curve m_curve;

        public CurveNode(Curve curve)
        {
            m_curve = curve;
        }

        public Curve GetCurve() => m_curve;
    }

    // An instance of a symbol: its nodes (Children) are in symbol coordinates.
    public class InstanceNode : RenderNode
    {
        private readonly ElementId m_symbolId;
        private readonly Transform m_transform;

        public InstanceNode(ElementId symbolId, Transform transform)
        {
            m_symbolId = symbolId;
            m_transform = new Transform(transform);
        }

        /// <summary>
        /// This list exists only in the stub, where the exporter replays it; Revit's InstanceNode
        /// has no children, as the host walks the symbol geometry itself between OnInstanceBegin
        /// and OnInstanceEnd.
        /// </summary>
        public IList<RenderNode> Children { get; } = new List<RenderNode>();

        public ElementId GetSymbolId() => m_symbolId;
        public Transform GetTransform() => new Transform(m_transform);
    }

    public class LinkNode : RenderNode
    {
        private readonly Document m_document;

        public LinkNode(Document document)
        {
            m_document = document;
        }

        public Document GetDocument() => m_document;
    }

    /// <summary>
    /// Empty in this stub, and the stub exporter never sends it; Revit's FaceNode gives the face
    /// being exported through GetFace.
    /// </summary>
    public class FaceNode : RenderNode
    {
    }

    public class LightNode : RenderNode
    {
    }

    public class RPCNode : RenderNode
    {
    }

    public class PolylineNode : RenderNode
    {
    }

    public class PointNode : RenderNode
    {
    }

    public class LineSegment : RenderNode
    {
    }

    public class PolylineSegments : RenderNode
    {
    }

    /// <summary>
    /// Empty here, while Revit's TextNode carries the text and its placement.
    /// </summary>
    public class TextNode : RenderNode
    {
    }

    // Export(view): Start (false stops at once), OnViewBegin, then each exported element of the
    // view's document in id order: OnElementBegin, its render nodes, for a link instance
    // OnLinkBegin / the linked document's elements / OnLinkEnd, then OnElementEnd; then
    // OnViewEnd and Finish. Exported elements: not element types, views, rooms or spaces, and
    // either having render nodes or being link instances. Skip from a ...Begin call skips
    // what is inside and the matching ...End. IsCanceled is asked before each element; once it
    // is true no further element begins, but what has begun still ends. Curve nodes are
    // replayed only when IncludeGeometricObjects is true. An exception
    // from the context ends the export unless ShouldStopOnError is false, in which case the
    // failing element is left and the next one follows. Finish is called in every case after
    // a successful Start.
    public class CustomExporter : IDisposable
    {
        private readonly Document m_document;
        private readonly IModelExportContext m_context;

        public CustomExporter(Document document, IModelExportContext context)
        {
            m_document = document;
            m_context = context;
        }

        public bool IncludeGeometricObjects { get; set; }
        public bool ShouldStopOnError { get; set; } = true;

        public void Export(View3D view)
        {
            if (!m_context.Start())
                return;

            try
            {
                if (m_context.OnViewBegin(new ViewNode(view.CameraInfo)) == RenderNodeAction.Proceed)
                {
                    ExportElements(view.Document ?? m_document);
                    m_context.OnViewEnd(view.Id);
                }
            }
            finally
            {
                m_context.Finish();
            }
        }

        /// <summary>
        /// Does nothing in this stub; Revit's CustomExporter.Dispose releases the exporter's native
        /// resources.
        /// </summary>
        public void Dispose()
        {
        }

        private static bool IsExported(Element element)
        {
            if (element is ElementType || element is View || element is SpatialElement)
                return false;
            return element.RenderNodes.Count > 0 || element is RevitLinkInstance;
        }

        // Returns false once the context has asked to cancel.
        private bool ExportElements(Document document)
        {
            foreach (Element element in document.Elements.Where(IsExported).ToList())
            {
                if (m_context.IsCanceled())
                    return false;
                if (!ExportElement(element))
                    return false;
            }
            return true;
        }

        private bool ExportElement(Element element)
        {
            bool completed = true;
            try
            {
                if (m_context.OnElementBegin(element.Id) == RenderNodeAction.Skip)
                    return true;

                ExportNodes(element.RenderNodes);
                var link = element as RevitLinkInstance;
                if (link?.GetLinkDocument() != null)
                {
                    var linkNode = new LinkNode(link.GetLinkDocument());
                    if (m_context.OnLinkBegin(linkNode) == RenderNodeAction.Proceed)
                    {
                        completed = ExportElements(link.GetLinkDocument());
                        m_context.OnLinkEnd(linkNode);
                    }
                }
                m_context.OnElementEnd(element.Id);
            }
            catch (Exception) when (!ShouldStopOnError)
            {
            }
            return completed;
        }

        private void ExportNodes(IEnumerable<RenderNode> nodes)
        {
            foreach (RenderNode node in nodes)
            {
                switch (node)
                {
                    case MaterialNode material:
                        m_context.OnMaterial(material);
                        break;
                    case PolymeshTopology polymesh:
                        m_context.OnPolymesh(polymesh);
                        break;
                    case InstanceNode instance:
                        if (m_context.OnInstanceBegin(instance) == RenderNodeAction.Proceed)
                        {
                            ExportNodes(instance.Children);
                            m_context.OnInstanceEnd(instance);
                        }
                        break;
                    case CurveNode curve when IncludeGeometricObjects:
                        m_context.OnCurve(curve);
                        break;
                }
            }
        }
    }
}
