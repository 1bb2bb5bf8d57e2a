/*
 * Hands out one lazily created REUtils and lists the documents reached through a document's link
 * instances.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace RVT2LMV.RvtExtractorUtils
{
    public class REUtils
    {
        private static REUtils m_inst;

        public static REUtils Instance()
        {
            if (m_inst == null)
            {
                m_inst = new REUtils();
            }
            return m_inst;
        }

        /// <summary>
        /// The documents loaded through the link instances of the given document, each once.
        /// </summary>
        public List<Document> GetLinkedDocuments(Document doc)
        {
            var linkedDocs = new List<Document>();
            using (var collector = new FilteredElementCollector(doc))
            {
                foreach (RevitLinkInstance link in collector.OfClass(typeof(RevitLinkInstance)))
                {
                    var linkDoc = link.GetLinkDocument();
                    // Several instances of one link return the same document, which Contains keeps
                    // once; a link that is not loaded gives null and is skipped.
                    if (linkDoc != null && !linkedDocs.Contains(linkDoc))
                        linkedDocs.Add(linkDoc);
                }
            }
            // Only direct links of doc are collected; links inside the linked documents are not
            // followed.
            return linkedDocs;
        }
    }
}
