using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Utility;

namespace RVT2LMV
{
    public partial class RevitExporter
    {
        public RevitExporter(string packagePath, DbManager dbManager)
        {
            throw new NotImplementedException();
        }

        public void Export(Document doc, ElementId viewId, string rvtInputPath, string packagePath, View3DInformation viewInformation, int packSize, bool isUseSimpleMaterials, List<string> buildingshell)
        {
            throw new NotImplementedException();
        }

        private void ReleaseUnmanaged()
        {
            throw new NotImplementedException();
        }

        private void WriteInstanceGeometryIntoLMV(Element elem, InstanceGeometry instanceGeometry)
        {
            throw new NotImplementedException();
        }

        private bool IsBoundingBoxIntersectWithSectionBox(BoundingBoxXYZ boundingBox)
        {
            throw new NotImplementedException();
        }

        public virtual void Finish()
        {
            throw new NotImplementedException();
        }

        public virtual RenderNodeAction OnViewBegin(ViewNode node)
        {
            throw new NotImplementedException();
        }

        public virtual RenderNodeAction OnLinkBegin(LinkNode node)
        {
            throw new NotImplementedException();
        }
    }
}
