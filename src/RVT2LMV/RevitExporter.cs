/*
 * Exports the 3D geometry of a Revit view through Revit's export-context callbacks. Element,
 * instance, link and view callbacks arrive in nested begin/end pairs. Each element gets an
 * InstanceGeometry tree: instance callbacks add and enter child nodes, and meshes and sampled
 * curve points are appended to whichever node is current. On element end the tree is collapsed,
 * handed to WriteInstanceGeometryIntoLMV, and disposed. Symbol geometry is cached for the
 * element's scope so that repeated instances reuse it. A link stack picks the document that
 * element ids are resolved against, and a native node stack is popped when a view or link ends.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Autodesk.ExtractorUtility.Log;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Structure;
using ExtractorToolkitInterop;
using log4net;
using ExceptionReporter = ExtractorToolkitInterop.ExceptionReporter;

namespace RVT2LMV
{
    public partial class RevitExporter : IModelExportContext, IDisposable
    {
        /// <summary>
        /// One logger is shared by every exporter instance; the debug lines log the traversal order
        /// of the callbacks.
        /// </summary>
        private readonly static ILog Log = LogManager.GetLogger(typeof(RevitExporter));

        /// <summary>
        /// IsCanceled reports this value back to Revit, which asks it during traversal.
        /// </summary>
        private bool m_canceled;
        /// <summary>
        /// ExportSpatialElements does nothing unless this is set.
        /// </summary>
        private bool m_isMasterView;
        private int m_index;
        /// <summary>
        /// Collects per-element geometry failures from OnElementEnd; it does not stop the export.
        /// </summary>
        private IList<GeometryNodeMessage> m_messages;

        // Revit output model
        private unsafe autodesk.cloudplatform.package.Package* m_package;
        private unsafe autodesk.cloudplatform.package.InstanceTreeNode* m_treeRoot;
        /// <summary>
        /// CacheCurve refreshes this from the top of the native node stack before it samples each
        /// curve.
        /// </summary>
        private unsafe autodesk.cloudplatform.package.InstanceTreeNode* m_nextNode;   //Node that should be filled next to generated node
        private MaterialManager m_matManager;
        private unsafe std.NodeStackList* m_nodeStacks;

        //Revit Context description
        private Document m_doc;
        private View3D m_view;
        /// <summary>
        /// UniqueIds of the elements to export. When the list is empty no filter is applied; when
        /// it has entries, OnElementBegin skips any other non-link element.
        /// </summary>
        private List<string> m_buildingshell;

        private unsafe std.ViewIdHandle* m_viewId;

        /// <summary>
        /// The element whose callbacks are running. OnMaterial keys materials by its id, and the
        /// rebar checks test its type.
        /// </summary>
        private Element m_currElem;
        private BoundingBoxXYZ m_sectionBox;
        private int m_cuttingElementIndex;
        /// <summary>
        /// When set, OnElementBegin tests each element's bounding box against m_sectionBox.
        /// </summary>
        private bool m_isSectionBoxEnabled;
        /// <summary>
        /// Set per element in OnElementBegin. While true, the symbol geometry cache is neither read
        /// nor written for that element's instances.
        /// </summary>
        private bool m_isCurrentElementCutBySectionBox;
        /// <summary>
        /// Created lazily by AddCamera and filled from the view orientation.
        /// </summary>
        private CameraInformation m_camera;

        /// <summary>
        /// Scene bounds grown by ExtendBy; m_isSceneBboxInitialized records that at least one box
        /// has been merged.
        /// </summary>
        private ExtractorToolkitInterop.Float3 m_sceneBboxMin;
        private ExtractorToolkitInterop.Float3 m_sceneBboxMax;
        private bool m_isSceneBboxInitialized;
        /// <summary>
        /// Parallel stacks whose tops describe the innermost link being traversed.
        /// GetCurrentDocument reads m_linkedDocs, and property-DB id generation reads m_links.
        /// OnLinkEnd pops both together.
        /// </summary>
        private Stack<Document> m_linkedDocs;
        private Stack<RevitLinkInstance> m_links;
        /// <summary>
        /// The node under construction. OnInstanceBegin moves it down to a new child, OnInstanceEnd
        /// moves it back up to the parent, and OnElementEnd disposes it and clears it.
        /// </summary>
        private InstanceGeometry m_currentInstanceGeometry;
        private IDictionary<string, SharedSymbolData> m_symbols;
        /// <summary>
        /// Keyed by symbol UniqueId. OnElementEnd clears it after each element is written, so reuse
        /// only happens within one element.
        /// </summary>
        private IDictionary<string, SymbolGeometry> m_symbolGeometry;

        private string m_rootDir;

        // The post processing DB manager
        private DbManager m_dbManager;

        /// <summary>
        /// Empties and disposes the managed collections and the current geometry, then also
        /// releases the unmanaged side. Disposing with true therefore frees both kinds of resource.
        /// </summary>
        private void ReleaseManaged()
        {
            m_messages.Clear();
            (m_messages as IDisposable)?.Dispose();
            m_linkedDocs.Clear();
            (m_linkedDocs as IDisposable)?.Dispose();
            m_links.Clear();
            (m_links as IDisposable)?.Dispose();
            m_symbols.Clear();
            (m_symbols as IDisposable)?.Dispose();
            m_symbolGeometry.Clear();
            (m_symbolGeometry as IDisposable)?.Dispose();
            m_currentInstanceGeometry?.Dispose();
            ReleaseUnmanaged();
        }
        /// <summary>
        /// Writes each Room and Space of the view's document as its own top-level instance, but
        /// only for the master view.
        /// </summary>
        private void ExportSpatialElements(View3D vi3d)
        {
            if (!m_isMasterView) return;
            if (vi3d is null) return;

            // Get the phase property. Only rooms with same phase as the view can be exported as part of the architectural model.
            Parameter phaseParam = vi3d.get_Parameter(BuiltInParameter.VIEW_PHASE);
            // Without a view phase no room can be matched, so nothing is exported.
            if (phaseParam is null) return;

            FilteredElementCollector collector = new FilteredElementCollector(vi3d.Document).OfClass(typeof(SpatialElement));

            foreach (Element o in collector)
            {
                if (o is Room || o is Space)
                {
                    Parameter phasec = o.get_Parameter(BuiltInParameter.ROOM_PHASE);
                    // Phases are compared by their display strings. A room whose phase reads
                    // differently from the view's phase is skipped.
                    if (phasec != null && phasec.AsValueString() == phaseParam.AsValueString())
                    {
                        try
                        {
                            m_currElem = o;
                            // The room gets a fresh tree with an identity transform and no parent,
                            // so it is written as a root like any element finished by
                            // OnElementEnd.
                            m_currentInstanceGeometry = new InstanceGeometry(o.Id.IntegerValue);
                            m_currentInstanceGeometry.Transform = Transform.Identity;
                            m_currentInstanceGeometry.AddSpatialElement(m_currElem as SpatialElement);
                            m_currentInstanceGeometry.Parent = null;
                            m_currentInstanceGeometry.ElementId = m_currElem.Id.IntegerValue;
                            m_currentInstanceGeometry.UniqueId = m_currElem.UniqueId;

                            WriteInstanceGeometryIntoLMV(m_currElem, m_currentInstanceGeometry);
                        }
                        catch (Exception e)
                        {
                            // A failing room is logged and reported, and the loop moves on to the
                            // next spatial element instead of aborting the export.
                            string logMessage = $"Error exporting spatial element {o.Id.IntegerValue} for view 3D {vi3d.Id.IntegerValue} phase \"{phaseParam.AsValueString()}\". Skip the spatial element.";
                            Log.Warn(logMessage, e);
                            ExceptionReporter.Report(logMessage, e);
                        }
                        finally
                        {
                            // The geometry and current element are cleared even on failure, so
                            // later callbacks do not see this room's state.
                            m_currentInstanceGeometry?.Dispose();
                            m_currentInstanceGeometry = null;
                            m_currElem = null;
                        }
                    }
                }

                // Every collected element is disposed, whether or not it matched, and the
                // collector is disposed after the loop.
                o.Dispose();
            }

            collector.Dispose();
        }

        /// <summary>
        /// Picks a material for a curve from the line colour of its graphics style category, then
        /// samples the curve into the current instance.
        /// </summary>
        private unsafe void CacheCurve(Autodesk.Revit.DB.Curve curve)
        {
            // Records the current top of the native node stack as the node to fill next.
            m_nextNode = *Module1.PeekNodeStack((std.NodeStackHandle*)m_nodeStacks);

            Autodesk.Revit.DB.Color lineColor = null;
            GraphicsStyle lineStyle = GetCurrentDocument().GetElement(curve.GraphicsStyleId) as GraphicsStyle;
            Category matCAT = lineStyle?.GraphicsStyleCategory;
            if (matCAT != null)
                lineColor = matCAT.LineColor;

            // The line-without-material default applies when the style, its category or a valid
            // colour is missing.
            int matId = m_matManager.defaultIndexForLineWithoutMaterial;
            if (lineColor != null && lineColor.IsValid == true)
            {
                // Revit's 0–255 channels are scaled to 0–1 floats with alpha fixed at 1; for
                // example (255, 128, 0) becomes (1.0, about 0.502, 0.0).
                ExtractorToolkitInterop.Color lmvColor = new ExtractorToolkitInterop.Color((float)(lineColor.Red / 255.0), (float)(lineColor.Green / 255.0), (float)(lineColor.Blue / 255.0), 1.0f);
                m_matManager.AddSimpleMaterial(matCAT.Id, lmvColor);

                // AddSimpleMaterial moves currentIndex to the material it registered, so the new
                // index is read back right after the call.
                matId = m_matManager.currentIndex;
            }

            if (matCAT != null) matCAT.Dispose();
            if (lineStyle != null) lineStyle.Dispose();

            CacheCurveWithMaterial(curve, matId);
        }

        /// <summary>
        /// Turns a curve into a polyline of points under the given material index and appends it to
        /// m_currentInstanceGeometry, which must not be null. The runtime type name decides the
        /// sampling.
        /// </summary>
        private void CacheCurveWithMaterial(Autodesk.Revit.DB.Curve curve, int matId)
        {
            List<XYZ> pntList = new List<XYZ>();
            Type t = curve.GetType();

            // A line needs only its two end points.
            if (t.Name.Equals("Line"))
            {
                pntList.Add(curve.GetEndPoint(0));
                pntList.Add(curve.GetEndPoint(1));
            }
            else
            {
                uint pointNum = 1;
                // Curves longer than 10 internal units are split into 10 steps. Shorter ones use
                // one step, which gives only the start and end points.
                if (curve.Length > 10)         //Do not split to too many number for very short edges.
                    pointNum = 10;

                // Arc: a bound arc is sampled between its end parameters, an unbound one over 0 to
                // 2π. For example, a bound arc from 0 to π with length above 10 uses a step of
                // π/10 and adds points at 0, 0.1π … 0.9π, plus π after the loop.
                if (t.Name.Equals("Arc"))
                {
                    double startPara, endParam;
                    if (curve.IsBound)
                    {
                        startPara = curve.GetEndParameter(0);
                        endParam = curve.GetEndParameter(1);
                    }
                    else
                    {
                        startPara = 0;
                        endParam = 2 * Math.PI;
                    }

                    double step = (endParam - startPara) / pointNum;
                    // This flag is passed as Evaluate's second argument, which Revit treats as
                    // "normalized". It is only true for bound, non-cyclic curves.
                    bool keepDynamicParam = curve.IsBound && !curve.IsCyclic;
                    if (startPara < endParam)
                    {
                        do
                        {
                            pntList.Add(curve.Evaluate(startPara, keepDynamicParam));
                            startPara = startPara + step;
                        }
                        while (startPara < endParam);
                    }
                    // The exact end parameter is always added after the loop, so the polyline
                    // reaches the curve's end even when the step does not land on it.
                    pntList.Add(curve.Evaluate(endParam, keepDynamicParam));
                }
                else if (t.Name.Equals("Ellipse"))
                {
                    double startPara, endParam;
                    if (curve.IsBound)
                    {
                        startPara = curve.GetEndParameter(0);
                        endParam = curve.GetEndParameter(1);
                    }
                    else
                    {
                        startPara = 0;
                        endParam = 2 * Math.PI;
                    }

                    double step = (endParam - startPara) / pointNum;
                    bool keepDynamicParam = curve.IsBound && !curve.IsCyclic;
                    if (startPara < endParam)
                    {
                        do
                        {
                            pntList.Add(curve.Evaluate(startPara, keepDynamicParam));
                            startPara = startPara + step;
                        }
                        while (startPara < endParam);
                    }
                    pntList.Add(curve.Evaluate(endParam, keepDynamicParam));
                }
                else
                {
                    // Any other curve type is sampled between its own end parameters.
                    double startPara = curve.GetEndParameter(0);
                    double endParam = curve.GetEndParameter(1);

                    // Parameters are evaluated as normalized only when both end parameters already
                    // lie strictly inside (0, 1], with a small tolerance above 1.
                    bool keepDynamicParam = curve.IsBound && !curve.IsCyclic &&
                        startPara > 0 && endParam < 1.000000001;

                    double step = (endParam - startPara) / pointNum;

                    if (startPara < endParam)
                    {
                        do
                        {
                            pntList.Add(curve.Evaluate(startPara, keepDynamicParam));
                            startPara = step + startPara;
                        }
                        while (startPara < endParam);
                    }
                    pntList.Add(curve.Evaluate(endParam, keepDynamicParam));
                }
            }

            // The material index is stored unsigned next to the points.
            m_currentInstanceGeometry.AddCurvePntsList((uint)matId, pntList);
        }

        /// <summary>
        /// Fills m_camera from the view node's camera info and the 3D view's orientation.
        /// </summary>
        private void AddCamera(ViewNode node)
        {
            if (null == m_camera)
                m_camera = new CameraInformation();

            CameraInfo camInfo = node.GetCameraInfo();
            bool isPerspective = camInfo.IsPespective;
            ViewOrientation3D orientation = m_view.GetOrientation();
            float targetDistance = (float)camInfo.TargetDistance;
            m_camera.TargetDistance = targetDistance;
            if (isPerspective)
            {
                // Perspective FOV is twice the half-angle subtended by half the horizontal extent
                // at the target distance. For example, extent 20 at distance 10 gives 2·atan(1) =
                // π/2.
                float FOVrad = (float)(Math.Atan(camInfo.HorizontalExtent / (camInfo.TargetDistance * 2.0)) * 2.0);
                m_camera.FOV = FOVrad;
            }
            else
            {
                // Orthographic views store an FOV of zero.
                m_camera.FOV = 0.0f;
            }

            m_camera.IsPerspective = isPerspective;
            m_camera.CameraPosition.Set((float)orientation.EyePosition.X, (float)orientation.EyePosition.Y, (float)orientation.EyePosition.Z);
            m_camera.ForwardDirection.Set((float)orientation.ForwardDirection.X, (float)orientation.ForwardDirection.Y, (float)orientation.ForwardDirection.Z);
            m_camera.UpDirection.Set((float)orientation.UpDirection.X, (float)orientation.UpDirection.Y, (float)orientation.UpDirection.Z);
            // Aspect ratio is horizontal over vertical extent, for example 16 by 9 gives about
            // 1.78.
            float aspectRatio = (float)(camInfo.HorizontalExtent / camInfo.VerticalExtent);
            m_camera.AspectRatio = aspectRatio;
            float orthoScale = (float)camInfo.VerticalExtent;
            m_camera.OrthoHeight = orthoScale; // In case of perspective models, Orthoscale is uninitialised, have zero value and not used.
        }

        /// <summary>
        /// Looks up the property-DB entity for an element, including link context when inside a
        /// link. It stamps that id on the native tree node and registers the view as a viewable of
        /// the entity. It returns -1 without a DB manager and 0 when no entity is found.
        /// </summary>
        private unsafe long LinkGNodeToPropertyDb(Element elem, autodesk.cloudplatform.package.InstanceTreeNode* pNode)
        {
            if (m_dbManager == null)
                return -1;

            // The innermost link instance, or null for the host document, is part of the generated
            // key, so the same element id in different links maps to different entities.
            long dbId = m_dbManager.FindEntityId(DbEntityIdGenerator.GenerateDbEntityId(m_links.Count != 0 ? m_links.Peek() : null, elem));
            if (0 == dbId)
            {
                Log.WarnFormat("Can't get parent db id for element:{0}", elem.Id);
                return dbId;
            }

            // The node id and the viewable registration are only set for a found entity.
            Module1.SetNodeId(pNode, (ulong)dbId);
            m_dbManager.AddViewableToElement(m_viewId, dbId);

            return dbId;
        }

        /// <summary>
        /// Opens the DB transaction, if a DB manager exists, before any geometry arrives. It always
        /// returns true, so the export starts.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Start()
        {
            using (var timeCollapsed = new AccumulativeLogTimer.Accumulator("RVT2LMV::RevitExporter::Start"))
            {
                if (null != m_dbManager)
                    m_dbManager.BeginTransaction();

                Log.Info("Start exporting geometry...");
            }

            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool IsCanceled()
        {
            return m_canceled;
        }

        /// <summary>
        /// Pops the native node stack when the view finishes.
        /// </summary>
        public virtual unsafe void OnViewEnd(Autodesk.Revit.DB.ElementId elementId)
        {
            using (var at = new AccumulativeLogTimer.Accumulator("RVT2LMV::RevitExporter::OnViewEnd"))
            {
                Module1.PopNodeStack((std.NodeStackHandle*)m_nodeStacks);
                Log.DebugFormat("RVT2LMV::RevitExporter::OnViewEnd {0}", elementId.IntegerValue);
            }
        }

        /// <summary>
        /// Starts the InstanceGeometry tree for an element, or skips the element.
        /// </summary>
        public virtual RenderNodeAction OnElementBegin(Autodesk.Revit.DB.ElementId elementId)
        {
            Log.DebugFormat("RVT2LMV::RevitExporter::OnElementBegin {0}", elementId.IntegerValue);
            using (var at = new AccumulativeLogTimer.Accumulator("RVT2LMV::RevitExporter::OnElementBegin"))
            {
                var currentElement = GetCurrentDocument().GetElement(elementId);
                m_currElem = currentElement;

                // Link should be handled differently from ordinary elements.
                // In OnElementEnd we might only receive a LinkedElementId. We have to put the LinkedElementId together with the correct RevitLinkInstance.
                if (currentElement is RevitLinkInstance)
                {
                    // Store the link document - we need this for the follow-up processing when we can't access the document through traversing the links anymore.
                    m_links.Push(currentElement as RevitLinkInstance);
                }
                else if (m_buildingshell.Count > 0 && !m_buildingshell.Contains(m_currElem.UniqueId))          //Limited output
                {
                    Log.DebugFormat("Skip non-building shell element {0}", elementId.IntegerValue);
                    return RenderNodeAction.Skip;
                }

                // Reset for every element, so a previous element's cut state does not leak into
                // this one.
                m_isCurrentElementCutBySectionBox = false;
                if (m_isSectionBoxEnabled)
                {
                    var boundingBox = m_currElem.get_BoundingBox(null);
                    if (boundingBox != null)
                    {
                        // The bounding box is widened by 1e-8 before the intersection test, so an
                        // element touching the section box counts as cut.
                        Module1.ExtendBox(boundingBox, 1e-8);
                        m_isCurrentElementCutBySectionBox = IsBoundingBoxIntersectWithSectionBox(boundingBox);
                    }
                }

                // The root node is numbered with the element id and starts with an identity
                // transform; instance callbacks add children to it.
                m_currentInstanceGeometry = new InstanceGeometry(elementId.IntegerValue);
                m_currentInstanceGeometry.Transform = Transform.Identity;
            }

            return RenderNodeAction.Proceed;
        }

        /// <summary>
        /// Finishes the element: adds rebar curves if needed, collapses the tree, writes it, and
        /// always disposes the current geometry. Exceptions are recorded, not rethrown.
        /// </summary>
        public virtual void OnElementEnd(Autodesk.Revit.DB.ElementId elementId)
        {
            Exception exception = null;
            using (var at = new AccumulativeLogTimer.Accumulator("RVT2LMV::RevitExporter::OnElementEnd"))
            {
                // Solid rebar in a fine view is exported as centerline curves here, while
                // OnPolymesh drops its meshes.
                if (IsCurrentElementSolidRebarInCurrentView()) ProcessRebar();
                if (m_currentInstanceGeometry != null)
                {
                    try
                    {
                        if (m_currElem != null)
                        {
                            // While-condition is to skip 'bad nodes' and dump subchild directly to upper non-bad node.
                            // For example: 
                            // element root    -- GN1 {Myel_FSB::449107} --> Geometry ({Myel_FSB::449107, Transform_identity})
                            //            -> GN2 {Myel_FSB::499104}] -- Transform --> Geometry ({Myel_FSB::499104})
                            // NOTE: here GN1 will be removed.
                            while (!m_currentInstanceGeometry.IsValid()
                                && 1 == m_currentInstanceGeometry.SubInstanceCount && (null == m_currentInstanceGeometry.Transform || m_currentInstanceGeometry.Transform.IsIdentity))
                            {
                                // Each pass replaces the node with its only child, until the node
                                // has geometry of its own, more than one child, or a non-identity
                                // transform.
                                m_currentInstanceGeometry = m_currentInstanceGeometry.SubInstances[0];
                            }

                            // The surviving node is detached from its parent and given the
                            // element's ids, so it can be written as a root.
                            m_currentInstanceGeometry.Parent = null;
                            m_currentInstanceGeometry.ElementId = elementId.IntegerValue;
                            m_currentInstanceGeometry.UniqueId = m_currElem.UniqueId;

                            if (InstanceGeometry.IsValid(m_currentInstanceGeometry))
                            {
                                WriteInstanceGeometryIntoLMV(m_currElem, m_currentInstanceGeometry);
                                m_symbolGeometry.Clear();           //Temporary code, to hold symbol geometry in limited instance scope.
                            }
                        }
                        else
                        {
                            Log.WarnFormat("Can't get element from Id : {0}", elementId.IntegerValue);
                        }
                    }
                    catch (Exception e)
                    {
                        exception = e;
                        Log.Error("Error in RevitExporter::OnElementEnd", exception);

                        int elemId = elementId.IntegerValue;
                        // The failure is stored as a GeometryError message with the element id as
                        // text, so the rest of the export continues.
                        m_messages.Add(new GeometryNodeMessage(
                            GeometryNodeMessageType.GeometryError,
                            Autodesk.ExtractorUtility.ErrorCodes.SystemFailedToProcessElementGeometry,
                            Convert.ToString(elemId), exception.Message));
                    }

                    // Whichever node is current after the collapse is disposed, and the field is
                    // cleared for the next element.
                    m_currentInstanceGeometry?.Dispose();
                    m_currentInstanceGeometry = null;
                }
                else
                {
                    Log.WarnFormat("Null current instance geometry for element {0} on calling RVT2LMV::RevitExporter::OnElementEnd", elementId.IntegerValue);
                }

                Log.DebugFormat("RVT2LMV::RevitExporter::OnElementEnd {0}", elementId.IntegerValue);
            }
        }

        public virtual RenderNodeAction OnFaceBegin(FaceNode node)
        {
            return RenderNodeAction.Proceed;
        }

        public virtual void OnFaceEnd(FaceNode node)
        {
        }
        /// <summary>
        /// Adds a child node for a symbol instance and makes it current, so meshes and curves that
        /// follow land on the child.
        /// </summary>
        public virtual RenderNodeAction OnInstanceBegin(InstanceNode node)
        {
            var symbolId = node.GetSymbolId().IntegerValue;
            Log.DebugFormat("RVT2LMV::RevitExporter::OnInstanceBegin for symbol {0}", symbolId);
            using (var at = new AccumulativeLogTimer.Accumulator("RVT2LMV::RevitExporter::OnInstanceBegin"))
            {
                // The child is numbered by its position among its siblings. For example, a third
                // instance under the same parent gets 2.
                InstanceGeometry instanceGeometry = new InstanceGeometry(m_currentInstanceGeometry.SubInstanceCount);
                instanceGeometry.SymbolId = symbolId;
                var symbol = GetCurrentDocument().GetElement(node.GetSymbolId());
                if (symbol != null)
                {
                    instanceGeometry.SymbolUniqueId = symbol.UniqueId;
                    symbol.Dispose();
                }
                // The instance transform is kept on the node rather than being applied to the
                // geometry.
                instanceGeometry.Transform = node.GetTransform();
                m_currentInstanceGeometry.AddSubInstance(instanceGeometry);
                m_currentInstanceGeometry = instanceGeometry;
            }

            return RenderNodeAction.Proceed;
        }

        /// <summary>
        /// Shares or caches the symbol geometry, then moves back to the parent node.
        /// </summary>
        public virtual void OnInstanceEnd(InstanceNode node)
        {
            using (var at = new AccumulativeLogTimer.Accumulator("RVT2LMV::RevitExporter::OnInstanceEnd"))
            {
                if (!string.IsNullOrEmpty(m_currentInstanceGeometry.SymbolUniqueId) && m_symbolGeometry.ContainsKey(m_currentInstanceGeometry.SymbolUniqueId) && false == m_isCurrentElementCutBySectionBox)
                {
                    //A symbol color should be same with instance.
                    var instanceGeometry = m_symbolGeometry[m_currentInstanceGeometry.SymbolUniqueId];
                    // For a symbol already seen in this element, the cached geometry and curves
                    // are attached. OnPolymesh and OnCurve returned early for this instance, so it
                    // has none of its own.
                    m_currentInstanceGeometry.Geometry = instanceGeometry.Geometry;
                    m_currentInstanceGeometry.CurvesList = instanceGeometry.CurvesList;
                }
                else if (!string.IsNullOrEmpty(m_currentInstanceGeometry.SymbolUniqueId) && !m_symbolGeometry.ContainsKey(m_currentInstanceGeometry.SymbolUniqueId) && false == m_isCurrentElementCutBySectionBox)
                {
                    // The first instance of a symbol stores its geometry and curves under the
                    // symbol UniqueId for later instances.
                    SymbolGeometry symbolGeometry = new SymbolGeometry(m_currentInstanceGeometry.SymbolUniqueId);
                    symbolGeometry.Geometry = m_currentInstanceGeometry.Geometry;
                    symbolGeometry.CurvesList = m_currentInstanceGeometry.CurvesList;
                    m_symbolGeometry[m_currentInstanceGeometry.SymbolUniqueId] = symbolGeometry;
                }

                //Simplify the node structure to decrease object numbers.
                //empty instance? remove
                if (!m_currentInstanceGeometry.IsValid() && null == m_currentInstanceGeometry.Transform)
                {
                    // An instance with no geometry and no transform is marked with the invalid
                    // symbol id.
                    m_currentInstanceGeometry.SymbolId = SymbolGeometry.InvalidSymbolId;
                    m_currentInstanceGeometry.Transform = null;
                }

                // A node without a parent stays current, so a root node is never replaced with
                // null.
                if (null != m_currentInstanceGeometry.Parent)
                    m_currentInstanceGeometry = m_currentInstanceGeometry.Parent;

                Log.DebugFormat("RVT2LMV::RevitExporter::OnInstanceEnd for symbol {0}", node.GetSymbolId().IntegerValue);
            }
        }

        /// <summary>
        /// Leaves a link by popping the node stack and both link stacks, so lookups return to the
        /// enclosing document.
        /// </summary>
        public virtual unsafe void OnLinkEnd(Autodesk.Revit.DB.LinkNode node)
        {
            using (var at = new AccumulativeLogTimer.Accumulator("RVT2LMV::RevitExporter::OnLinkEnd"))
            {
                Module1.PopNodeStack((std.NodeStackHandle*)m_nodeStacks);
                m_linkedDocs.Pop();
                m_links.Pop();
                Log.DebugFormat("RVT2LMV::RevitExporter::OnLinkEnd of document {0}", node.GetDocument().PathName);
            }
        }

        public virtual void OnLight(LightNode node)
        {
        }

        public virtual void OnRPC(RPCNode node)
        {
        }

        /// <summary>
        /// Registers the material for the current element. Its resulting currentIndex is the index
        /// OnPolymesh uses for the meshes that follow.
        /// </summary>
        public virtual void OnMaterial(MaterialNode node)
        {
            using (var at = new AccumulativeLogTimer.Accumulator("RVT2LMV::RevitExporter::OnMaterial"))
            {
                m_matManager.AddMaterial(GetCurrentDocument(), m_currElem.Id, node);
            }
        }

        /// <summary>
        /// Appends a mesh with the current material index to the current node.
        /// </summary>
        public virtual void OnPolymesh(PolymeshTopology node)
        {
            // Solid rebar meshes are dropped; ProcessRebar adds their centerlines instead.
            if (IsCurrentElementSolidRebarInCurrentView() == true) return;
            // Instances of an already cached symbol take their geometry in OnInstanceEnd, so their
            // meshes are not appended.
            if (!string.IsNullOrEmpty(m_currentInstanceGeometry.SymbolUniqueId) && m_symbolGeometry.ContainsKey(m_currentInstanceGeometry.SymbolUniqueId) && false == m_isCurrentElementCutBySectionBox)
                return;

            using (var at = new AccumulativeLogTimer.Accumulator("RVT2LMV::RevitExporter::OnPolymesh"))
            {
                m_currentInstanceGeometry.AppendMesh(m_matManager.currentIndex, node);
            }
        }

        /// <summary>
        /// Samples a curve into the current node unless the symbol is already cached. Traversal
        /// always continues.
        /// </summary>
        public virtual RenderNodeAction OnCurve(CurveNode node)
        {
            if (!string.IsNullOrEmpty(m_currentInstanceGeometry.SymbolUniqueId) && m_symbolGeometry.ContainsKey(m_currentInstanceGeometry.SymbolUniqueId) && false == m_isCurrentElementCutBySectionBox)
                return RenderNodeAction.Proceed;

            using (var at = new AccumulativeLogTimer.Accumulator("RVT2LMV::RevitExporter::OnCurve"))
            {
                var curve = node.GetCurve();
                CacheCurve(curve);
            }

            return RenderNodeAction.Proceed;
        }

        public virtual RenderNodeAction OnPolyline(PolylineNode node)
        {
            return RenderNodeAction.Proceed;
        }

        public virtual RenderNodeAction OnPoint(PointNode node)
        {
            return RenderNodeAction.Proceed;
        }

        public virtual void OnLineSegment(LineSegment node)
        {
        }

        public virtual void OnPolylineSegments(PolylineSegments node)
        {
        }

        public virtual void OnText(TextNode node)
        {
        }

        #region Helper functions
        /// <summary>
        /// Returns the innermost linked document while inside a link, otherwise the exported
        /// document, so element and style ids resolve in the right document.
        /// </summary>
        Autodesk.Revit.DB.Document GetCurrentDocument()
        {
            var currentDoc = m_doc;

            if (m_linkedDocs.Count > 0)
            {
                currentDoc = m_linkedDocs.Peek();
            }

            return currentDoc;
        }

        /// <summary>
        /// Grows the scene box component by component. For example, min (0,0,0) merged with
        /// (-1,2,3) gives (-1,0,0).
        /// </summary>
        void ExtendBy(ExtractorToolkitInterop.Float3 min, ExtractorToolkitInterop.Float3 max)
        {
            m_isSceneBboxInitialized = true;
            m_sceneBboxMin.Set(Math.Min(m_sceneBboxMin.Get(0), min.Get(0)), Math.Min(m_sceneBboxMin.Get(1), min.Get(1)), Math.Min(m_sceneBboxMin.Get(2), min.Get(2)));
            m_sceneBboxMax.Set(Math.Max(m_sceneBboxMax.Get(0), max.Get(0)), Math.Max(m_sceneBboxMax.Get(1), max.Get(1)), Math.Max(m_sceneBboxMax.Get(2), max.Get(2)));
        }

        /// <summary>
        /// True only when a view is set at fine detail and the current element is a Rebar or
        /// RebarInSystem shown as solid in it.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool IsCurrentElementSolidRebarInCurrentView()
        {
            var currentElement = m_currElem;
            var rebarElement = currentElement as Rebar;
            var rebarInSystem = currentElement as RebarInSystem;

            if (m_view != null && m_view.DetailLevel == ViewDetailLevel.Fine &&
                ((rebarElement != null && rebarElement.IsSolidInView(m_view)) ||
                (rebarInSystem != null && rebarInSystem.IsSolidInView(m_view))))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// For solid rebar in a fine view, samples the centerline curves of every bar position
        /// under the current material index.
        /// </summary>
        private void ProcessRebar()
        {
            var currentElement = m_currElem;
            var rebarElement = currentElement as Rebar;
            var rebarInSystem = currentElement as RebarInSystem;

            if (m_view.DetailLevel == ViewDetailLevel.Fine)
            {
                if (rebarElement != null && rebarElement.IsSolidInView(m_view))
                {
                    // Only planar curves are taken for free-form rebar, one set per bar position.
                    for (int i = 0; i < rebarElement.NumberOfBarPositions; i++)
                        foreach (Curve curve in rebarElement
                            .GetTransformedCenterlineCurves(true, false, false, MultiplanarOption.IncludeOnlyPlanarCurves, i))
                        {
                            CacheCurveWithMaterial(curve, m_matManager.currentIndex);
                        }
                }

                if (rebarInSystem != null && rebarInSystem.IsSolidInView(m_view))
                {
                    for (var i = 0; i < rebarInSystem.NumberOfBarPositions; i += 1)
                        foreach (Curve curve in rebarInSystem
                            .GetTransformedCenterlineCurves(true, false, false, i))
                        {
                            CacheCurveWithMaterial(curve, m_matManager.currentIndex);
                        }
                }
            }
        }
        #endregion

        /// <summary>
        /// With true, both managed and unmanaged resources are released, because ReleaseManaged
        /// ends with ReleaseUnmanaged. With false, only unmanaged ones are released.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
                ReleaseManaged();            //Release managed object
            else
                ReleaseUnmanaged();          //Release unmanaged object
        }

        /// <summary>Release resources</summary>
        public void Dispose()
        {
            // Finalization is suppressed because the call above already released the unmanaged
            // side.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
