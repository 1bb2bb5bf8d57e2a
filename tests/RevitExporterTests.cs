/*
 * Builds in-memory documents whose elements carry render nodes, exports a 3D view through the
 * database manager and the package writer into a temporary directory, and checks the package read
 * back. Export runs the database build first, then hands the same manager to
 * RevitExportUtils.Export, and runs an optional callback while the manager is still open. Package
 * then loads the written JSON into XML trees, and the directory is deleted afterwards. Tree nodes
 * are found by their "Name [id]" label, and each node's geometry names are looked up in a
 * dictionary gathered from every geometry pack.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Xml;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;
using Utility;
using Xunit;

namespace RVT2LMV.Tests
{
    public class RevitExporterTests
    {
        // The package read back: the tree's nodes by name, the geometries by name, cameras, metadata.
        private class Package
        {
            /// <summary>
            /// The roots of the three fixed-name files. The JSON reader maps each object to an
            /// element per key and each array entry to an "item" element.
            /// </summary>
            public readonly XElement Tree, Cameras, Metadata;
            /// <summary>
            /// Keyed by geometry name across all packs. Add throws on a repeated name, so a
            /// geometry written twice fails the constructor, and the single-entry checks below rely
            /// on that.
            /// </summary>
            public readonly Dictionary<string, XElement> Geometry = new Dictionary<string, XElement>();

            public Package(string dir)
            {
                Tree = Read(dir, "instance_tree.json");
                Cameras = Read(dir, "cameras.json");
                Metadata = Read(dir, "metadata.json");
                // GetFiles returns full paths, so only the file name is passed on to Read, which
                // joins it with dir again.
                foreach (string pack in Directory.GetFiles(dir, "geometry_*.json"))
                    foreach (XElement g in Read(dir, Path.GetFileName(pack)).Element("geometries").Elements())
                        Geometry.Add((string)g.Element("name"), g);
            }

            /// <summary>
            /// Array entries of every kind are "item" elements, including numbers and geometry
            /// names. Only tree nodes have a "children" key, so this filter keeps just them.
            /// </summary>
            public IEnumerable<XElement> Nodes => Tree.Descendants("item").Where(e => e.Element("children") != null);

            /// <summary>
            /// Single throws on zero or several matches, so each lookup also checks that the
            /// element appears exactly once. For example, "Chair" with id 12 is matched as "Chair
            /// [12]".
            /// </summary>
            public XElement Node(Element element) => Nodes.Single(n => (string)n.Element("name") == $"{element.Name} [{element.Id.IntegerValue}]");

            /// <summary>
            /// The values are geometry names, used as keys into Geometry.
            /// </summary>
            public static string[] GeometryOf(XElement node) => node.Element("geometry").Elements().Select(e => e.Value).ToArray();

            public static IEnumerable<XElement> Children(XElement node) => node.Element("children").Elements();

            /// <summary>
            /// Transforms come out as twelve numbers: the 3x3 rotation first, then the translation
            /// in the last three.
            /// </summary>
            public static double[] Numbers(XElement array) => array.Elements().Select(e => (double)e).ToArray();

            private static XElement Read(string dir, string file)
            {
                var bytes = File.ReadAllBytes(Path.Combine(dir, file));
                // Max quotas lift the reader's size limits, so long vertex arrays load.
                using (var reader = JsonReaderWriterFactory.CreateJsonReader(bytes, XmlDictionaryReaderQuotas.Max))
                    return XElement.Load(reader);
            }
        }

        private static XYZ P(double x, double y, double z) => new XYZ(x, y, z);

        /// <summary>
        /// The triangle spans size along X and Y at the origin. It has one facet, corner uvs and a
        /// single Z normal for the whole face.
        /// </summary>
        private static PolymeshTopology Triangle(double size) =>
            new PolymeshTopology(new[] { P(0, 0, 0), P(size, 0, 0), P(0, size, 0) }, new[] { new PolymeshFacet(0, 1, 2) },
                new[] { new UV(0, 0), new UV(1, 0), new UV(0, 1) }, new[] { XYZ.BasisZ }, DistributionOfNormals.OnePerFace);

        /// <summary>
        /// The node refers to the symbol by id and is placed by a pure translation. The given nodes
        /// become its children, in order.
        /// </summary>
        private static InstanceNode Instance(FamilySymbol symbol, XYZ offset, params RenderNode[] children)
        {
            var node = new InstanceNode(symbol.Id, Transform.CreateTranslation(offset));
            foreach (RenderNode child in children)
                node.Children.Add(child);
            return node;
        }

        /// <summary>
        /// The element is registered first, then its render nodes are appended in the order given.
        /// A MaterialNode therefore stays ahead of the meshes that follow it.
        /// </summary>
        private static T Add<T>(Document doc, T element, params RenderNode[] nodes) where T : Element
        {
            doc.AddElement(element);
            foreach (RenderNode node in nodes)
                element.RenderNodes.Add(node);
            return element;
        }

        /// <summary>
        /// Each symbol gets its own same-named family.
        /// </summary>
        private static FamilySymbol Symbol(Document doc, string name)
        {
            var family = doc.AddElement(new Family { Name = name });
            return doc.AddElement(new FamilySymbol { Name = name, Family = family });
        }

        private static BoundingBoxXYZ Box(XYZ min, XYZ max) => new BoundingBoxXYZ { Min = min, Max = max };

        // Builds the database, exports the view into a new package and reads the package back.
        private static Package Export(Document doc, View3D view, List<string> buildingShell, Action<DbManager> check = null)
        {
            // A fresh GUID-named directory holds both the database and the package, so the single
            // recursive delete in finally removes everything.
            string dir = Path.Combine(Path.GetTempPath(), "export-" + Guid.NewGuid().ToString("N"));
            try
            {
                using (var dbManager = new DbManager(doc, doc.PathName, Path.Combine(dir, "db")))
                {
                    // The database is built before the package export, which receives the same
                    // manager. The node dbIds are compared with this database's ids.
                    dbManager.Export();
                    // Besides the view and paths, the call takes the view information marked as
                    // master view, the values 2 and true, and the building-shell list of
                    // UniqueIds.
                    RevitExportUtils.Export(doc, dbManager, view.Id, doc.PathName, Path.Combine(dir, "pkg"),
                        new View3DInformation { IsMasterView = true }, 2, true, buildingShell);
                    // The callback runs inside the using block, before the manager is disposed.
                    check?.Invoke(dbManager);
                }
                // The package is read into memory here, before finally deletes the directory.
                return new Package(Path.Combine(dir, "pkg"));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ExportWritesElementsSharedSymbolsCurvesRoomAndCamera()
        {
            var doc = new Document("/models/office.rvt");
            var brick = doc.AddElement(new Material { Name = "Brick" });
            var glass = doc.AddElement(new Material { Name = "Glass" });
            var phase = doc.AddElement(new Phase { Name = "New Construction" });
            var demolished = doc.AddElement(new Phase { Name = "Existing" });
            var chair = Symbol(doc, "Chair");

            // Two meshes, sizes 4 and 2, each preceded by a different material node.
            var wall = Add(doc, new Wall { Name = "Wall" }, new MaterialNode(brick.Id), Triangle(4), new MaterialNode(glass.Id), Triangle(2));
            // Both chairs use the same symbol with identical content and differ only by
            // translation, x = 10 and x = 20.
            var chair1 = Add(doc, new FamilyInstance { Name = "Chair", Symbol = chair }, Instance(chair, P(10, 0, 0), new MaterialNode(brick.Id), Triangle(1)));
            var chair2 = Add(doc, new FamilyInstance { Name = "Chair", Symbol = chair }, Instance(chair, P(20, 0, 0), new MaterialNode(brick.Id), Triangle(1)));
            var line = Add(doc, new Element { Name = "Line" }, new CurveNode(Line.CreateBound(P(0, 0, 0), P(3, 0, 0))));
            // The arc has radius 10 and runs from 0 to π/2, so its length is 10·π/2 ≈ 15.7.
            Arc arcCurve = Arc.Create(P(0, 0, 0), 10, 0, Math.PI / 2, XYZ.BasisX, XYZ.BasisY);
            var arc = Add(doc, new Element { Name = "Arc" }, new CurveNode(arcCurve));

            var linked = new Document("/models/site.rvt");
            var linkedWall = Add(linked, new Wall { Name = "Fence" }, Triangle(1));
            // The link shifts the site document's fence up by 50.
            var link = Add(doc, new RevitLinkInstance(linked, Transform.CreateTranslation(P(0, 0, 50))) { Name = "Site" });

            // Four points and four triangles make a closed tetrahedron, shared by both rooms.
            var shell = new TriangulatedShellComponent(new[] { P(0, 0, 0), P(5, 0, 0), P(0, 5, 0), P(0, 0, 3) },
                new[] { new TriangleInShellComponent(0, 2, 1), new TriangleInShellComponent(0, 1, 3), new TriangleInShellComponent(1, 2, 3), new TriangleInShellComponent(2, 0, 3) });
            var room = doc.AddElement(new Room { Name = "Office", Solid = new Solid(new[] { shell }) });
            room.AddParameter(new Parameter(BuiltInParameter.ROOM_PHASE, phase.Id));
            // Store lies in the Existing phase, while the view is set to New Construction.
            var oldRoom = doc.AddElement(new Room { Name = "Store", Solid = new Solid(new[] { shell }) });
            oldRoom.AddParameter(new Parameter(BuiltInParameter.ROOM_PHASE, demolished.Id));

            var view = doc.AddElement(new View3D { Name = "{3D}", CameraInfo = new CameraInfo(true, 10, 2, 1) });
            view.AddParameter(new Parameter(BuiltInParameter.VIEW_PHASE, phase.Id));
            // Eye at (0,-10,0), up +Z, forward +Y. The expected target (0,0,0) is 10 units ahead
            // along forward.
            view.SetOrientation(new ViewOrientation3D(P(0, -10, 0), XYZ.BasisZ, XYZ.BasisY));

            // Ids are collected inside the callback because the manager is disposed before Export
            // returns.
            var ids = new Dictionary<Element, long>();
            Package package = Export(doc, view, new List<string>(), db =>
            {
                foreach (Element e in new Element[] { wall, chair1, chair2, line, arc, room })
                    ids[e] = db.FindEntityId(e.UniqueId);
                // The linked fence is looked up by an id generated from the link and the element,
                // not by its own UniqueId.
                ids[linkedWall] = db.FindEntityId(DbEntityIdGenerator.GenerateDbEntityId(link, linkedWall));
            });

            // Each element's node carries its database id; the view's node holds them, rooms lie beside it.
            XElement viewNode = package.Nodes.Single(n => (string)n.Element("name") == "{3D}");
            // Six children: the wall, two chairs, the line, the arc and the link. The rooms are
            // not counted.
            Assert.Equal(6, Package.Children(viewNode).Count());
            XElement linkNode = package.Node(link);
            Assert.Equal(new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 50 }, Package.Numbers(linkNode.Element("transform")));
            // Same holds because Node returns an element of the same tree. This proves the fence
            // is the link's only child.
            Assert.Same(package.Node(linkedWall), Package.Children(linkNode).Single());
            foreach (KeyValuePair<Element, long> pair in ids)
            {
                // A positive id means the element was found in the database.
                Assert.True(pair.Value > 0);
                Assert.Equal(pair.Value, (long)package.Node(pair.Key).Element("dbId"));
            }

            // Two meshes of two materials, with their uvs and one normal per vertex.
            XElement[] wallMeshes = Package.GeometryOf(package.Node(wall)).Select(n => package.Geometry[n]).ToArray();
            Assert.Equal(2, wallMeshes.Select(m => (int)m.Element("material")).Distinct().Count());
            Assert.Equal(new double[] { 0, 0, 0, 4, 0, 0, 0, 4, 0 }, Package.Numbers(wallMeshes[0].Element("vertices")));
            // The topology gave one normal per face, yet three copies of (0,0,1) are expected, one
            // per vertex.
            Assert.Equal(new double[] { 0, 0, 1, 0, 0, 1, 0, 0, 1 }, Package.Numbers(wallMeshes[0].Element("normals")));
            Assert.Equal(new double[] { 0, 0, 1, 0, 0, 1 }, Package.Numbers(wallMeshes[0].Element("uvs")));
            // The second mesh's triangle indices start again at 0.
            Assert.Equal(new double[] { 0, 1, 2 }, Package.Numbers(wallMeshes[1].Element("triangles")));

            // The second chair refers to the first one's geometry, each through its own transform.
            Assert.Equal(Package.GeometryOf(package.Node(chair1)), Package.GeometryOf(package.Node(chair2)));
            Assert.Equal(new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1, 20, 0, 0 }, Package.Numbers(package.Node(chair2).Element("transform")));

            // A line keeps its two ends; an arc longer than 10 is sampled in ten steps plus its end.
            XElement linePoints = package.Geometry[Package.GeometryOf(package.Node(line)).Single()];
            Assert.Equal("polyline", (string)linePoints.Element("kind"));
            Assert.Equal(new double[] { 0, 0, 0, 3, 0, 0 }, Package.Numbers(linePoints.Element("points")));
            // The loop samples t = 0, π/20, 2π/20, … while t stays below π/2, then the end point
            // at π/2, about (0,10,0). The count check below requires the exporter to produce the
            // same number of points.
            var expected = new List<double>();
            double t = 0, step = Math.PI / 2 / 10;
            do
            {
                expected.AddRange(new[] { 10 * Math.Cos(t), 10 * Math.Sin(t), 0 });
                t += step;
            }
            while (t < Math.PI / 2);
            expected.AddRange(new[] { 10 * Math.Cos(Math.PI / 2), 10.0, 0 });
            double[] arcPoints = Package.Numbers(package.Geometry[Package.GeometryOf(package.Node(arc)).Single()].Element("points"));
            Assert.Equal(expected.Count, arcPoints.Length);
            // Zip pairs the coordinates in order, and each pair must agree to within 1e-5.
            Assert.All(expected.Zip(arcPoints, (a, b) => Math.Abs(a - b)), d => Assert.True(d < 1e-5));

            // Only the room of the view's phase, with its mesh.
            XElement roomNode = package.Node(room);
            // The triangles are the shell's index triples, flattened in the order given.
            Assert.Equal(new double[] { 0, 2, 1, 0, 1, 3, 1, 2, 3, 2, 0, 3 }, Package.Numbers(package.Geometry[Package.GeometryOf(roomNode).Single()].Element("triangles")));
            Assert.DoesNotContain(package.Nodes, n => ((string)n.Element("name")).StartsWith("Store"));

            // The camera looks from the eye along the forward direction; the scene box holds the chairs,
            // the arc and the moved link.
            XElement camera = package.Cameras.Elements().Single();
            Assert.Equal("perspective", (string)camera.Element("projection"));
            Assert.Equal(new double[] { 0, -10, 0 }, Package.Numbers(camera.Element("position")));
            Assert.Equal(new double[] { 0, 0, 0 }, Package.Numbers(camera.Element("target")));
            // Compared to five decimal places.
            Assert.Equal(2 * Math.Atan(0.1), (double)camera.Element("fieldOfView"), 5);
            Assert.Equal("ft", (string)package.Metadata.Element("unit"));
            // Worked maxima: x 21 is the second chair at 20 plus its size-1 triangle, y 10 is the
            // arc's top point, and z 50 is the link's shift.
            Assert.Equal(new double[] { 21, 10, 50 }, Package.Numbers(package.Metadata.Element("sceneBox").Element("max")));
        }

        // The building-shell list leaves out what it does not name. Instances crossing a face of a
        // moved section box are cut and share no geometry, in the host or in a link moved to the
        // box; those inside it share. An empty sub-instance without a transform gets no node: its
        // own sub-instance hangs under the element's node.
        [Fact]
        public void ShellListSectionBoxAndEmptySubInstances()
        {
            // Each instance is placed at (x,3,3) with a bounding box from x to x+7 and from 2 to 8
            // in y and z.
            FamilyInstance AddBox(Document d, FamilySymbol symbol, double x)
            {
                FamilyInstance chair = Add(d, new FamilyInstance { Name = "Box", Symbol = symbol }, Instance(symbol, P(x, 3, 3), Triangle(1)));
                chair.SetBoundingBox(Box(P(x, 2, 2), P(x + 7, 8, 8)));
                return chair;
            }

            var doc = new Document("/models/rules.rvt");
            var box = Symbol(doc, "Box");
            var outer = Symbol(doc, "Outer");
            // Indices 0–1 sit at x = 108 and 2–3 at x = 102. The section box spans x 100..110, so
            // boxes 108..115 cross its face and boxes 102..109 lie inside.
            var chairs = new[] { 108.0, 108.0, 102.0, 102.0 }.Select(x => AddBox(doc, box, x)).ToList();
            var site = new Document("/models/site.rvt");
            var siteBox = Symbol(site, "Box");
            // Indices 4–5 sit in the site at x = 8. After the link's +100 shift they span
            // 108..115, and the test expects them cut like the host's first pair.
            chairs.AddRange(new[] { 8.0, 8.0 }.Select(x => AddBox(site, siteBox, x)));
            Add(doc, new RevitLinkInstance(site, Transform.CreateTranslation(P(100, 0, 0))) { Name = "Site" });
            // The outer instance has an identity transform and no geometry of its own; its only
            // child is a box instance at (105,5,5).
            var nested = Add(doc, new Element { Name = "Nested" }, Triangle(3),
                new InstanceNode(outer.Id, Transform.Identity) { Children = { Instance(box, P(105, 5, 5), Triangle(1)) } });
            // Not named in the shell list, so it is expected to be missing.
            var left = Add(doc, new Wall { Name = "Left out" }, Triangle(2));

            var view = doc.AddElement(new View3D { Name = "Cut", IsSectionBoxActive = true });
            // The box is 0..10 on each axis, moved by +100 in x.
            view.SetSectionBox(new BoundingBoxXYZ { Min = P(0, 0, 0), Max = P(10, 10, 10), Transform = Transform.CreateTranslation(P(100, 0, 0)) });

            // The shell list names the six box instances and the nested element, but not the wall.
            Package package = Export(doc, view, chairs.Concat(new Element[] { nested }).Select(e => e.UniqueId).ToList());

            Assert.DoesNotContain(package.Nodes, n => ((string)n.Element("name")).StartsWith("Left out"));

            string[][] geometry = chairs.Select(c => Package.GeometryOf(package.Node(c))).ToArray();
            Assert.NotEqual(geometry[0], geometry[1]);
            Assert.Equal(geometry[2], geometry[3]);
            Assert.NotEqual(geometry[4], geometry[5]);

            // Single shows that the outer instance got no node; the inner one hangs directly under
            // the element.
            XElement inner = Package.Children(package.Node(nested)).Single();
            Assert.Equal(new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1, 105, 5, 5 }, Package.Numbers(inner.Element("transform")));
            Assert.Single(Package.GeometryOf(inner));
        }

        // In one element, the second instance of a symbol takes the geometry cached by the first,
        // whatever its own nodes draw: both refer to the first's geometry, written once.
        [Fact]
        public void SecondInstanceOfASymbolInOneElementTakesTheFirstsGeometry()
        {
            var doc = new Document("/models/desk.rvt");
            var drawer = Symbol(doc, "Drawer");
            // Two drawer instances in one element, at z 1 and z 2, drawing triangles of size 1 and
            // 2.
            var desk = Add(doc, new Element { Name = "Desk" }, Instance(drawer, P(0, 0, 1), Triangle(1)), Instance(drawer, P(0, 0, 2), Triangle(2)));
            var view = doc.AddElement(new View3D { Name = "{3D}" });

            Package package = Export(doc, view, new List<string>());

            string[][] geometry = Package.Children(package.Node(desk)).Select(Package.GeometryOf).ToArray();
            Assert.Equal(2, geometry.Length);
            Assert.Equal(geometry[0], geometry[1]);
            // The size-1 vertices show that both instances refer to the first instance's geometry.
            Assert.Equal(new double[] { 0, 0, 0, 1, 0, 0, 0, 1, 0 }, Package.Numbers(package.Geometry[geometry[0].Single()].Element("vertices")));
            Assert.Single(package.Geometry);

            // Disposing a sub-instance leaves its parent whole.
            var parent = new InstanceGeometry(desk.Id.IntegerValue);
            parent.AddSubInstance(new InstanceGeometry(0));
            parent.SubInstances[0].Dispose();
            // The parent still counts its disposed sub-instance.
            Assert.Equal(1, parent.SubInstanceCount);
        }

        // Rebar drawn solid in a fine view comes out as its centrelines; its meshes are left out.
        [Fact]
        public void SolidRebarInFineViewIsWrittenAsCenterlines()
        {
            var doc = new Document("/models/rebar.rvt");
            // The bar's triangle mesh is expected to be dropped.
            var bar = Add(doc, new Rebar { Name = "Bar" }, Triangle(1));
            // One bar position with one straight curve, 5 long, which becomes the expected
            // polyline.
            bar.BarPositionCurves.Add(new List<Curve> { Line.CreateBound(P(0, 0, 0), P(5, 0, 0)) });
            var view = doc.AddElement(new View3D { Name = "Fine", DetailLevel = ViewDetailLevel.Fine });
            bar.SetSolidInView(view, true);

            Package package = Export(doc, view, new List<string>());

            XElement geometry = package.Geometry[Package.GeometryOf(package.Node(bar)).Single()];
            Assert.Equal("polyline", (string)geometry.Element("kind"));
            Assert.Equal(new double[] { 0, 0, 0, 5, 0, 0 }, Package.Numbers(geometry.Element("points")));
        }
    }
}
