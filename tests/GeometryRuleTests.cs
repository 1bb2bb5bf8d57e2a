using Autodesk.Revit.DB;
using Xunit;

namespace RVT2LMV.Tests
{
    public class GeometryRuleTests
    {
        [Fact]
        public void IntersectPlaneLineHitsInsideABoundLineAndMissesBeyondIt()
        {
            var plane = Plane.CreateByNormalAndOrigin(new XYZ(0, 0, 1), new XYZ(0, 0, 5));

            var hit = Module1.IntersectPlaneLine(plane, Line.CreateBound(new XYZ(1, 2, 0), new XYZ(1, 2, 10)));
            Assert.True(hit.IsAlmostEqualTo(new XYZ(1, 2, 5)));

            Assert.Null(Module1.IntersectPlaneLine(plane, Line.CreateBound(new XYZ(0, 0, 0), new XYZ(0, 0, 4))));
            Assert.Null(Module1.IntersectPlaneLine(plane, Line.CreateBound(new XYZ(0, 0, 1), new XYZ(3, 0, 1))));
        }
    }
}
