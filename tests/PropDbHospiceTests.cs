using System;
using System.IO;
using Autodesk.Revit.DB;
using Xunit;

namespace RVT2LMV.Tests
{
    public class PropDbHospiceTests
    {
        // One database manager a document: a second one for the same document is refused, and a
        // document without one gives null.
        [Fact]
        public void OneDbManagerPerDocument()
        {
            var doc = new Document("/models/hospice.rvt");
            string dir = Path.Combine(Path.GetTempPath(), "hospice-" + Guid.NewGuid().ToString("N"));
            try
            {
                using (var dbManager = new DbManager(doc, doc.PathName, dir))
                {
                    PropDbHospice.Instance().AddDbManager(doc, dbManager);

                    Assert.Same(dbManager, PropDbHospice.Instance().GetDbManager(doc));
                    Assert.Throws<ArgumentException>(() => PropDbHospice.Instance().AddDbManager(doc, dbManager));
                    Assert.Null(PropDbHospice.Instance().GetDbManager(new Document("/models/other.rvt")));
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        // A level gives its plan view; without a level the id is invalid rather than an exception.
        [Fact]
        public void LevelWrapperFallsBackToInvalidId()
        {
            var doc = new Document("/models/levels.rvt");
            var plan = doc.AddElement(new View { Name = "Level 1" });
            var level = doc.AddElement(new Level { Name = "Level 1", AssociatedPlanViewId = plan.Id });

            Assert.Equal(plan.Id, new LevelWrapper(level).AssociatedPlanViewId);
            Assert.Equal(ElementId.InvalidElementId, new LevelWrapper(null).AssociatedPlanViewId);
        }
    }
}
