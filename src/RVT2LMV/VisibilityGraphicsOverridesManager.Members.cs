using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace RVT2LMV
{
    public partial class VisibilityGraphicsOverridesManager
    {
        private void InternalSetupForCateoryOverride(View view, List<Document> docs)
        {
            throw new NotImplementedException();
        }

        private void InternalSetupForFilterOverride(View view, List<Document> docs)
        {
            throw new NotImplementedException();
        }
    }
}
