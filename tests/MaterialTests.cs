/*
 * Tests material and colour export. Most tests build in-memory documents with render nodes, run
 * RevitExportUtils.Export into a temporary package folder, and read materials.json and the
 * geometry files back as sorted text lines, one "kind name|r,g,b|opacity|texture" line per
 * geometry. Simple mode takes colours from materials, overrides and line categories. Asset mode
 * takes them from appearance assets and looks for bitmaps in a texture library that
 * WithTextureLibrary registers. The last test calls VisibilityGraphicsOverridesManager directly to
 * check how template, view, category, filter and element overrides combine.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Xml;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using Utility;
using Microsoft.Win32;
using Xunit;
using Color = Autodesk.Revit.DB.Color;

namespace RVT2LMV.Tests
{
    public class MaterialTests
    {
        /// <summary>
        /// Reads materials.json and every geometry file, with each member of the top-level JSON
        /// array as one child element.
        /// </summary>
        private static XElement[] Read(string file)
        {
            using (var reader = JsonReaderWriterFactory.CreateJsonReader(File.ReadAllBytes(file), XmlDictionaryReaderQuotas.Max))
                return XElement.Load(reader).Elements().ToArray();
        }

        // Exports the view and gives each geometry's kind with its material read back from the
        // package: "name|r,g,b|opacity|texture".
        private static List<string> Export(View3D view, bool isUseSimpleMaterials, out string dir)
        {
            // A fresh folder per call that is not deleted; it is handed out through dir so a test
            // can look at copied textures.
            dir = Path.Combine(Path.GetTempPath(), "mattest-" + Guid.NewGuid().ToString("N"));
            RevitExportUtils.Export(view.Document, null, view.Id, view.Document.PathName, dir, new View3DInformation(), 100, isUseSimpleMaterials, null);

            // Materials are kept in file order so that a geometry's material index picks its line.
            // Channels and opacity are rounded to two places, so red 204 shows as 204/255 = 0.80.
            var materials = Read(Path.Combine(dir, "materials.json")).Select(m =>
                string.Format("{0}|{1}|{2:0.00}|{3}", (string)m.Element("name"),
                    string.Join(",", m.Element("diffuse").Elements().Select(c => ((float)c).ToString("0.00"))),
                    (float)m.Element("opacity"), (string)m.Element("texture"))).ToArray();
            // Geometries from all geometry_*.json files are joined and sorted ordinally, so the
            // result does not depend on how many files were written or in what order.
            return Directory.GetFiles(dir, "geometry_*.json").SelectMany(f => Read(f).Single(e => e.Name == "geometries").Elements())
                .Select(g => (string)g.Element("kind") + " " + materials[(int)g.Element("material")])
                .OrderBy(g => g, StringComparer.Ordinal).ToList();
        }

        private static Element AddGeometry(Document doc, BuiltInCategory category, params RenderNode[] nodes)
        {
            // A bare element of the given category, with its render nodes kept in the order given.
            var el = doc.AddElement(new Element { Category = Category.GetCategory(doc, category) });
            foreach (RenderNode node in nodes)
                el.RenderNodes.Add(node);
            return el;
        }

        private static PolymeshTopology Triangle()
        {
            // One facet over the origin and the X and Y unit points.
            return new PolymeshTopology(new[] { XYZ.Zero, XYZ.BasisX, XYZ.BasisY }, new[] { new PolymeshFacet(0, 1, 2) });
        }

        private static MaterialNode Node(Material material, Asset appearance = null)
        {
            // The material's transparency in percent becomes a fraction: 50 gives 0.5, which the
            // export reports as opacity 0.50.
            var node = new MaterialNode(material.Id) { Color = material.Color, Transparency = material.Transparency / 100.0 };
            node.SetAppearance(appearance);
            return node;
        }

        private static Asset Appearance(string name, string bitmap)
        {
            // generic_diffuse gives the colour 0.2, 0.4, 0.6, and its connected UnifiedBitmap
            // asset names the bitmap; generic_transparency 0.25 is expected back as opacity 0.75.
            var asset = new Asset(name);
            var diffuse = new AssetPropertyDoubleArray4d("generic_diffuse", 0.2, 0.4, 0.6, 1.0);
            var texture = new Asset("UnifiedBitmap");
            texture.AddProperty(new AssetPropertyString("unifiedbitmap_Bitmap", bitmap));
            diffuse.AddConnectedProperty(texture);
            asset.AddProperty(diffuse);
            asset.AddProperty(new AssetPropertyDouble("generic_transparency", 0.25));
            return asset;
        }

        // Simple mode: materials by id (reused), an element override, a category line colour and
        // the default line material. Asset mode: the appearance's colour and its system texture,
        // copied into the package.
        [Fact]
        public void ExportWritesTheMaterialsOfAViewInBothModes()
        {
            var doc = new Document(@"C:\models\materials.rvt");
            var view = doc.AddElement(new View3D());
            // Brick's red 204 is expected as 0.80, and Glass's transparency 50 as opacity 0.50.
            var brick = doc.AddElement(new Material { Name = "Brick", Color = new Color(204, 0, 0) });
            var glass = doc.AddElement(new Material { Name = "Glass", Color = new Color(0, 0, 204), Transparency = 50 });
            var lines = Category.GetCategory(doc, BuiltInCategory.OST_Lines);
            lines.LineColor = new Color(0, 128, 0);
            // A curve whose GraphicsStyleId names this style takes the Lines category's colour
            // 0,128,0, expected as 0.00,0.50,0.00.
            var style = doc.AddElement(new GraphicsStyle { GraphicsStyleCategory = lines });
            var styled = Line.CreateBound(XYZ.Zero, XYZ.BasisZ);
            styled.GraphicsStyleId = style.Id;

            // Two walls drawn with Brick give two mesh lines with the same Brick material.
            AddGeometry(doc, BuiltInCategory.OST_Walls, Node(brick), Triangle());
            AddGeometry(doc, BuiltInCategory.OST_Walls, Node(brick), Triangle());
            var overridden = AddGeometry(doc, BuiltInCategory.OST_Walls, Node(glass), Triangle());
            // The element override replaces Glass's colour with yellow. The expected name carries
            // the override's channels and Glass's 50, and the opacity stays 0.50.
            view.SetElementOverrides(overridden.Id, new OverrideGraphicSettings().SetSurfaceForegroundPatternColor(new Color(255, 255, 0)));
            // The curve without a style is expected with the default line material: white, named
            // -1.
            AddGeometry(doc, BuiltInCategory.OST_Lines, new CurveNode(styled), new CurveNode(Line.CreateBound(XYZ.Zero, XYZ.BasisX)));
            // The linked Steel material has Brick's id but is still expected as a material of its
            // own, so a link's materials are not merged with the host's by id.
            LinkModelWithMaterialOfId(doc, brick.Id, new Material { Name = "Steel", Color = new Color(128, 128, 128) });

            Assert.Equal(new[]
            {
                "mesh Brick|0.80,0.00,0.00|1.00|",
                "mesh Brick|0.80,0.00,0.00|1.00|",
                "mesh R255G255B0_50|1.00,1.00,0.00|0.50|",
                "mesh Steel|0.50,0.50,0.50|1.00|",
                "polyline -1|1.00,1.00,1.00|1.00|",
                "polyline -2000013|0.00,0.50,0.00|1.00|",
            }, Export(view, true, out _));
            // An override without a colour matches no other override.
            Assert.False(new ColorSettings(null, 0) == new ColorSettings(new Color(255, 255, 0), 0));

            // Asset mode: a host appearance and a linked one name the same bitmap by a path
            // relative to the library's Textures folder.
            var doc2 = new Document(@"C:\models\assets.rvt");
            var view2 = doc2.AddElement(new View3D());
            var stone = doc2.AddElement(new Material { Name = "Stone" });
            AddGeometry(doc2, BuiltInCategory.OST_Walls, Node(stone, Appearance("Stone", "1/Mats/stone.png")), Triangle());
            LinkModelWithMaterialOfId(doc2, stone.Id, new Material { Name = "Marble" }, Appearance("Marble", "1/Mats/stone.png"));
            WithTextureLibrary(mats =>
            {
                // The bitmap is put in the library before Export so that it can be found and
                // copied.
                File.WriteAllText(Path.Combine(mats, "stone.png"), "stone texels");
                // Both materials take the asset's colour and opacity, and both point at the one
                // copy under textures/.
                Assert.Equal(new[] { "mesh Marble|0.20,0.40,0.60|0.75|textures/stone.png", "mesh Stone|0.20,0.40,0.60|0.75|textures/stone.png" }, Export(view2, false, out string dir));
                Assert.Equal("stone texels", File.ReadAllText(Path.Combine(dir, "textures", "stone.png")));
            });
        }

        // Links a model whose material, drawn on its first element, takes the id of a host material.
        private static void LinkModelWithMaterialOfId(Document host, ElementId id, Material material, Asset appearance = null)
        {
            var linked = new Document(@"C:\models\linked.rvt");
            // The material is added as the second element, as the host's material is in both
            // callers, so the assert checks that it gets the same integer id.
            var element = AddGeometry(linked, BuiltInCategory.OST_Walls);
            Assert.Equal(id.IntegerValue, linked.AddElement(material).Id.IntegerValue);
            // The node is made only after AddElement, so it carries the id the material received.
            element.RenderNodes.Add(Node(material, appearance));
            element.RenderNodes.Add(Triangle());
            host.AddElement(new RevitLinkInstance(linked, Transform.Identity));
        }

        // A bitmap found in neither the texture library nor the additional paths leaves the
        // material without a texture; a material without an appearance gets the default one.
        [Fact]
        public void AssetMaterialsWithoutTextureOrAppearance()
        {
            var doc = new Document(@"C:\models\missing.rvt");
            var view = doc.AddElement(new View3D());
            var stone = doc.AddElement(new Material { Name = "Stone" });
            var plain = doc.AddElement(new Material { Name = "Plain" });
            // An absolute bitmap path outside the library and outside any additional path.
            AddGeometry(doc, BuiltInCategory.OST_Walls, Node(stone, Appearance("Stone", @"C:\nowhere\missing.png")), Triangle());
            AddGeometry(doc, BuiltInCategory.OST_Walls, Node(plain), Triangle());

            WithTextureLibrary(mats =>
            {
                // Plain, which has no appearance, is expected as the default material named 0,
                // grey 0.40, fully opaque; Stone keeps its asset colour but gets no texture.
                Assert.Equal(new[] { "mesh 0|0.40,0.40,0.40|1.00|", "mesh Stone|0.20,0.40,0.60|0.75|" }, Export(view, false, out string dir));
                // No bitmap was found, so no textures folder is made.
                Assert.False(Directory.Exists(Path.Combine(dir, "textures")));
            });
        }

        // Runs the action with a new texture library (the registry names its folder, with
        // backslashes as on the host) and gives it the library's "1\Mats" folder. The folder is
        // read when the texture manager is first made, so a new manager is made for the action.
        private static void WithTextureLibrary(Action<string> action)
        {
            // The value goes under HKEY_LOCAL_MACHINE, so the test needs write access to that
            // hive; finally removes it again.
            const string key = @"Software\Wow6432Node\Autodesk\ADSKTextureLibrary\1";
            string library = Path.Combine(Path.GetTempPath(), "mattest-" + Guid.NewGuid().ToString("N"));
            // Textures/1/Mats mirrors the 1/Mats prefix of the bitmap paths used in the tests, so
            // 1/Mats/stone.png names a file in this folder.
            Directory.CreateDirectory(Path.Combine(library, "Textures", "1", "Mats"));
            // SysTextureMgr keeps its single instance in the private static s_inst; setting it to
            // null through reflection makes the next use build a new manager.
            FieldInfo instance = typeof(SysTextureMgr).GetField("s_inst", BindingFlags.NonPublic | BindingFlags.Static);
            using (RegistryKey textureLib = Registry.LocalMachine.CreateSubKey(key))
                textureLib.SetValue("LibraryPaths", library + @"\Textures\");
            instance.SetValue(null, null);
            try
            {
                action(Path.Combine(library, "Textures", "1", "Mats"));
            }
            finally
            {
                // false makes the delete pass silently if the key is already gone; clearing s_inst
                // again keeps the temporary library out of later tests.
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
                instance.SetValue(null, null);
            }
        }

        private static OverrideGraphicSettings Surface(Color color, int transparency = 0)
        {
            // Transparency defaults to 0, which in the merge keeps any earlier transparency.
            return new OverrideGraphicSettings().SetSurfaceForegroundPatternColor(color).SetSurfaceTransparency(transparency);
        }

        private static Wall AddWall(Document doc, string name)
        {
            return doc.AddElement(new Wall { Name = name, Category = Category.GetCategory(doc, BuiltInCategory.OST_Walls) });
        }

        private static void AssertOverride(VisibilityGraphicsOverridesManager manager, Element el, Color color, int transparency)
        {
            // On failure the element's name is the message. The lookup uses the element's own
            // document, which for linkedWall is the linked one.
            Assert.True(manager.TryGetOverrideColor(el.Document, el.Id, out ColorSettings settings), el.Name);
            Assert.Equal(color, settings.GetColor());
            Assert.Equal(transparency, settings.GetTransparency());
        }

        // Template, then view; per view category, then filters (the first listed wins), then
        // elements; a later colour replaces an earlier one, a zero transparency keeps the earlier one.
        [Fact]
        public void OverridesMergeTemplateThenViewAndCategoryThenFilterThenElement()
        {
            Color red = new Color(255, 0, 0), green = new Color(0, 255, 0), blue = new Color(0, 0, 255);
            Color magenta = new Color(255, 0, 255), yellow = new Color(255, 255, 0);
            var walls = new ElementId(BuiltInCategory.OST_Walls);

            var doc = new Document(@"C:\models\host.rvt");
            var linked = new Document(@"C:\models\linked.rvt");
            doc.AddElement(new RevitLinkInstance(linked, Transform.Identity));
            Wall plain = AddWall(doc, "plain"), filtered = AddWall(doc, "filtered"), own = AddWall(doc, "own");
            Wall linkedWall = AddWall(linked, "linked");
            Element floor = doc.AddElement(new Element { Name = "floor", Category = Category.GetCategory(doc, BuiltInCategory.OST_Floors) });

            // Matches the walls named filtered and own, so both filters apply to those two walls.
            var onlyFiltered = new ElementFilter(e => e.Name == "filtered" || e.Name == "own");
            var first = doc.AddElement(new ParameterFilterElement("first", new[] { walls }, onlyFiltered));
            var second = doc.AddElement(new ParameterFilterElement("second", new[] { walls }, onlyFiltered));

            var template = doc.AddElement(new View3D { IsTemplate = true });
            template.SetCategoryOverrides(walls, Surface(red, 30));
            template.SetFilterOverrides(first.Id, Surface(magenta));
            // view uses template as its view template, and both set the walls category and the
            // first filter.
            var view = doc.AddElement(new View3D { ViewTemplateId = template.Id });
            view.SetCategoryOverrides(walls, Surface(green));
            view.SetFilterOverrides(first.Id, Surface(blue));
            view.SetFilterOverrides(second.Id, Surface(magenta, 60));
            view.SetElementOverrides(own.Id, Surface(yellow));

            var manager = new VisibilityGraphicsOverridesManager(doc, view);
            manager.Setup();

            // plain: template red 30, then view green 0, so green replaces red and the zero keeps
            // 30.
            AssertOverride(manager, plain, green, 30);
            // The linked wall, in the linked document, gets the same walls category overrides as
            // the host's walls.
            AssertOverride(manager, linkedWall, green, 30);
            // filtered: the categories give green 30. At view level, filter first gives blue and
            // second gives magenta 60; blue stays because first is listed first, and 60 replaces
            // 30.
            AssertOverride(manager, filtered, blue, 60);
            // own: as for filtered, then its element override yellow 0 replaces the colour and
            // keeps 60.
            AssertOverride(manager, own, yellow, 60);
            // Nothing overrides the floors category, so no colour is found.
            Assert.False(manager.TryGetOverrideColor(doc, floor.Id, out _));
        }
    }
}
