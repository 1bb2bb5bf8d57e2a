using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;

namespace RVT2LMV
{
    public partial class MaterialManager
    {
        public unsafe MaterialManager(autodesk.cloudplatform.package.Package* package, string rootDir)
        {
            throw new NotImplementedException();
        }

        public void AddSimpleMaterial(ElementId key, ExtractorToolkitInterop.Color color)
        {
            throw new NotImplementedException();
        }

        public void AddSimpleMaterial(Document doc, ElementId curElemId, ElementId materialId, MaterialNode node)
        {
            throw new NotImplementedException();
        }

        public void AddMaterial(ElementId materialId, Asset asset)
        {
            throw new NotImplementedException();
        }

        private void releaseConnectedPropertyCache()
        {
            throw new NotImplementedException();
        }
    }
}
