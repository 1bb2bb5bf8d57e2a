using System;
using Autodesk.Revit.DB;

namespace RVT2LMV
{
    public partial class DbManager
    {
        public DbManager(Document doc, string rvtPath, string dbPath)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Builds the property database of the document and its linked documents.
        /// </summary>
        public void Export()
        {
            throw new NotImplementedException();
        }

        public bool IsPropertiesAlreadyAdded(string uniqueId)
        {
            throw new NotImplementedException();
        }

        public long FindEntityId(string uniqueId)
        {
            throw new NotImplementedException();
        }

        private void AddElementToDB(Document doc, Element elem, long parentId, bool isLinkPrototypeDocument)
        {
            throw new NotImplementedException();
        }

        private void ExportExtraMetadata(Document doc)
        {
            throw new NotImplementedException();
        }

        private void CacheNestedFamilyRelationship(Document doc)
        {
            throw new NotImplementedException();
        }

        private void ExportLinkedModelData(Document doc, Element elem)
        {
            throw new NotImplementedException();
        }

        private void ExportParameterValue(long rootEntId, Parameter parameter, Definition definition, string typeName, int flags)
        {
            throw new NotImplementedException();
        }

        private void AddCrossLink(Document doc, ElementId hostId, long linkedEntId, string label, string reverseLabel)
        {
            throw new NotImplementedException();
        }

        private void ExportElementsFlags()
        {
            throw new NotImplementedException();
        }

        public unsafe void AddViewableToElement(std.ViewIdHandle* viewId, long entId)
        {
            throw new NotImplementedException();
        }
    }
}
