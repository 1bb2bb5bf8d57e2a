/*
 * Builds a small in-memory model, fills a property database for it and writes its 3D view as a
 * package under the single directory named on the command line. BuildModel returns the document
 * together with its 3D view. Main then creates the DbManager and registers it with PropDbHospice.
 * It calls Export to fill the database before RevitExportUtils.Export, which gets the same manager
 * back from the registry. The manager's transaction is committed and the manager disposed only
 * after the package is written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using RVT2LMV;
using Utility;

// The start: does the host's part (a small model in the stand-in host), then what the calling
// program does: one DbManager for the document, the database, the export of the 3D view.
class Program
{
    /// <summary>
    /// Returns 2 on a usage error and 0 after both outputs are written.
    /// </summary>
    static int Main(string[] args)
    {
        // Exactly one argument, the output directory, is accepted; none or several print the usage
        // line.
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: mono Example.exe OUTDIR");
            return 2;
        }
        // A relative argument is resolved against the current directory, so the printed paths are
        // absolute.
        var outDir = Path.GetFullPath(args[0]);
        var packagePath = Path.Combine(outDir, "package");
        var dbPath = Path.Combine(outDir, "db");
        // Only the package folder is created here; the DbManager constructor creates the db folder
        // itself.
        Directory.CreateDirectory(packagePath);

        var doc = BuildModel(out View3D view);

        // The document's own PathName serves as the source path, so the document entity's Source
        // File is that path.
        var dbManager = new DbManager(doc, doc.PathName, dbPath);
        // Registering comes before the export, because the export below gets the manager through
        // PropDbHospice.GetDbManager rather than from this variable.
        PropDbHospice.Instance().AddDbManager(doc, dbManager);
        dbManager.Export();

        RevitExportUtils.Export(doc, PropDbHospice.Instance().GetDbManager(doc), view.Id, doc.PathName, packagePath,
            new View3DInformation { IsMasterView = true }, 1 << 20, true, new List<string>());

        // The commit comes after the geometry export and before Dispose, so the manager is still
        // open while the package is written.
        dbManager.CommitTransaction();
        dbManager.Dispose();

        Console.WriteLine("package:  " + packagePath);
        Console.WriteLine("database: " + dbManager.DBPath);
        return 0;
    }

    /// <summary>
    /// Builds a flat quadrilateral a-b-c-d as two triangles (0,1,2) and (0,2,3), with the UV
    /// corners (0,0), (1,0), (1,1), (0,1) and a normal of (b-a)×(d-a). For the wall, a=0,
    /// b=(10,0,0) and d=(0,0,3) give (10,0,0)×(0,0,3) = (0,-30,0), normalized to (0,-1,0).
    /// </summary>
    static PolymeshTopology Quad(XYZ a, XYZ b, XYZ c, XYZ d)
    {
        return new PolymeshTopology(new[] { a, b, c, d }, new[] { new PolymeshFacet(0, 1, 2), new PolymeshFacet(0, 2, 3) },
            new[] { new UV(0, 0), new UV(1, 0), new UV(1, 1), new UV(0, 1) }, new[] { (b - a).CrossProduct(d - a).Normalize() },
            DistributionOfNormals.OnePerFace);
    }

    /// <summary>
    /// The 3D view comes back through the out parameter, because Main needs its Id for the export.
    /// </summary>
    static Document BuildModel(out View3D view)
    {
        var doc = new Document("/models/Office.rvt");

        var concrete = doc.AddElement(new Material { Name = "Concrete", Color = new Color(190, 190, 180) });
        var wallType = doc.AddElement(new ElementType { Name = "Generic - 200mm", FamilyName = "Basic Wall" });
        var wall = doc.AddElement(new Wall { Name = "Wall 1", Category = Category.GetCategory(doc, BuiltInCategory.OST_Walls) });
        // The wall gets its type here, which AddElementToDB later reads through GetTypeId as
        // Family Name "Basic Wall" and Type Name "Generic - 200mm".
        wall.ChangeTypeId(wallType.Id);
        wall.AddParameter(new Parameter(BuiltInParameter.ALL_MODEL_MARK, "W-01"));
        wall.SetBoundingBox(new BoundingBoxXYZ { Min = XYZ.Zero, Max = new XYZ(10, 0.5, 3) });
        // The material node is added to the wall's render nodes ahead of the quad it precedes.
        wall.RenderNodes.Add(new MaterialNode(concrete.Id) { Color = concrete.Color });
        wall.RenderNodes.Add(Quad(XYZ.Zero, new XYZ(10, 0, 0), new XYZ(10, 0, 3), new XYZ(0, 0, 3)));

        // A desk whose drawer is a nested family instance; the drawer's symbol is drawn twice.
        var family = doc.AddElement(new Family { Name = "Desk" });
        var deskSymbol = doc.AddElement(new FamilySymbol { Name = "1200x600", Family = family });
        var drawerSymbol = doc.AddElement(new FamilySymbol { Name = "Drawer", Family = family });
        var desk = doc.AddElement(new FamilyInstance { Name = "Desk", Symbol = deskSymbol, Category = Category.GetCategory(doc, BuiltInCategory.OST_Furniture) });
        var drawer = doc.AddElement(new FamilyInstance { Name = "Drawer", Symbol = drawerSymbol, Category = Category.GetCategory(doc, BuiltInCategory.OST_Furniture) });
        // Ties the drawer to the desk as a nested component; the database walk records such
        // children through FamilyInstance.SuperComponent.
        desk.AddSubComponent(drawer);
        desk.SetBoundingBox(new BoundingBoxXYZ { Min = new XYZ(2, 3, 0), Max = new XYZ(4, 4, 1) });
        // The desk top is drawn at a translation of (2,3,0): its quad at z=1 from (0,0) to (2,1)
        // lands on (2,3,1)–(4,4,1), the top face of the desk's bounding box.
        var top = new InstanceNode(deskSymbol.Id, Transform.CreateTranslation(new XYZ(2, 3, 0)));
        top.Children.Add(Quad(new XYZ(0, 0, 1), new XYZ(2, 0, 1), new XYZ(2, 1, 1), new XYZ(0, 1, 1)));
        desk.RenderNodes.Add(top);
        // Each offset adds one instance node to the single drawer element. The translations
        // (2.2,3,0.5) and (3.2,3,0.5) place the 0.6 by 0.4 faces at x 2.2–2.8 and 3.2–3.8, z
        // 0.5–0.9, inside the desk's box.
        foreach (var x in new[] { 0.2, 1.2 })
        {
            var box = new InstanceNode(drawerSymbol.Id, Transform.CreateTranslation(new XYZ(2 + x, 3, 0.5)));
            box.Children.Add(Quad(XYZ.Zero, new XYZ(0.6, 0, 0), new XYZ(0.6, 0, 0.4), new XYZ(0, 0, 0.4)));
            drawer.RenderNodes.Add(box);
        }

        // A model line of the red line style.
        var lines = doc.AddElement(new GraphicsStyle { GraphicsStyleCategory = Category.GetCategory(doc, BuiltInCategory.OST_Lines) });
        // The red color is set on the style's category, which the model line element also uses as
        // its own category.
        lines.GraphicsStyleCategory.LineColor = new Color(255, 0, 0);
        var modelLine = doc.AddElement(new Element { Name = "Model Line", Category = lines.GraphicsStyleCategory });
        var edge = Line.CreateBound(new XYZ(0, 2, 0), new XYZ(10, 2, 0));
        // The curve carries the style's id, so the curve node is tied to the red line style.
        edge.GraphicsStyleId = lines.Id;
        modelLine.RenderNodes.Add(new CurveNode(edge));

        // A room of the view's phase.
        var phase = doc.AddElement(new Phase { Name = "New Construction" });
        var room = doc.AddElement(new Room { Name = "Office 101" });
        // The room's phase parameter holds the same phase id that the view's VIEW_PHASE parameter
        // is given below.
        room.AddParameter(new Parameter(BuiltInParameter.ROOM_PHASE, phase.Id));
        // Four vertices and four triangles, each leaving out one vertex, close a tetrahedron.
        room.Solid = new Solid(new[] { new TriangulatedShellComponent(
            new[] { new XYZ(0, 1, 0), new XYZ(10, 1, 0), new XYZ(10, 8, 0), new XYZ(0, 8, 3) },
            new[] { new TriangleInShellComponent(0, 1, 2), new TriangleInShellComponent(0, 1, 3),
                new TriangleInShellComponent(1, 2, 3), new TriangleInShellComponent(0, 2, 3) }) });

        // A linked structural model holding one column.
        var linked = new Document("/models/Structure.rvt");
        var column = linked.AddElement(new FamilyInstance { Name = "Column" });
        column.RenderNodes.Add(Quad(XYZ.Zero, new XYZ(0.4, 0, 0), new XYZ(0.4, 0, 3), new XYZ(0, 0, 3)));
        var linkType = doc.AddElement(new RevitLinkType { Name = "Structure.rvt" });
        // The link instance is added to the host document, so the DbManager constructor finds it
        // when it collects RevitLinkInstance elements. The linked column is then placed at a
        // translation of (5,5,0).
        var link = doc.AddElement(new RevitLinkInstance(linked, Transform.CreateTranslation(new XYZ(5, 5, 0))) { Name = "Structure.rvt" });
        link.ChangeTypeId(linkType.Id);

        view = doc.AddElement(new View3D { Name = "{3D}", DetailLevel = ViewDetailLevel.Fine });
        view.AddParameter(new Parameter(BuiltInParameter.VIEW_PHASE, phase.Id));
        // The eye sits at (-20,-20,15) with Z up. The direction (1,1,-0.5) has length 1.5 and
        // normalizes to about (0.667, 0.667, -0.333), aiming down toward the model.
        view.SetOrientation(new ViewOrientation3D(new XYZ(-20, -20, 15), XYZ.BasisZ, new XYZ(1, 1, -0.5).Normalize()));
        view.CameraInfo = new CameraInfo(true, 30.0, 16.0, 9.0);
        return doc;
    }
}
