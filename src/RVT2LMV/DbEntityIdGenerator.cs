using Autodesk.Revit.DB;

namespace RVT2LMV
{
    public static class DbEntityIdGenerator
    {
        /// <summary>
        /// The key of an element in the property database: a host element's UniqueId, or for an
        /// element of a linked document its link instance's UniqueId and its own, joined by '/'.
        /// </summary>
        public static string GenerateDbEntityId(RevitLinkInstance linkInstance, Element elem)
        {
            if (linkInstance == null)
                return elem.UniqueId;

            return linkInstance.UniqueId + "/" + elem.UniqueId;
        }
    }
}
