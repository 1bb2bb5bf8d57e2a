using System.Collections.Generic;
using Autodesk.Revit.DB;
using Xunit;

namespace RVT2LMV.Tests
{
    public class MaterialTests
    {
        private static OverrideGraphicSettings Surface(Color color, int transparency = 0)
        {
            return new OverrideGraphicSettings().SetSurfaceForegroundPatternColor(color).SetSurfaceTransparency(transparency);
        }

        private static Wall AddWall(Document doc, string name)
        {
            return doc.AddElement(new Wall { Name = name, Category = Category.GetCategory(doc, BuiltInCategory.OST_Walls) });
        }

        private static void AssertOverride(VisibilityGraphicsOverridesManager manager, Element el, Color color, int transparency)
        {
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

            var onlyFiltered = new ElementFilter(e => e.Name == "filtered" || e.Name == "own");
            var first = doc.AddElement(new ParameterFilterElement("first", new[] { walls }, onlyFiltered));
            var second = doc.AddElement(new ParameterFilterElement("second", new[] { walls }, onlyFiltered));

            var template = doc.AddElement(new View3D { IsTemplate = true });
            template.SetCategoryOverrides(walls, Surface(red, 30));
            template.SetFilterOverrides(first.Id, Surface(magenta));
            var view = doc.AddElement(new View3D { ViewTemplateId = template.Id });
            view.SetCategoryOverrides(walls, Surface(green));
            view.SetFilterOverrides(first.Id, Surface(blue));
            view.SetFilterOverrides(second.Id, Surface(magenta, 60));
            view.SetElementOverrides(own.Id, Surface(yellow));

            var manager = new VisibilityGraphicsOverridesManager(doc, view);
            manager.Setup();

            AssertOverride(manager, plain, green, 30);
            AssertOverride(manager, linkedWall, green, 30);
            AssertOverride(manager, filtered, blue, 60);
            AssertOverride(manager, own, yellow, 60);
            Assert.False(manager.TryGetOverrideColor(doc, floor.Id, out _));
        }
    }
}
