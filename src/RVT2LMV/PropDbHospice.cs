/*
 * Maps each Revit Document to one DbManager in a single shared instance, which is created on the
 * first call to Instance and used to register and look up managers.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
namespace RVT2LMV
{
    public class PropDbHospice
    {
        private Dictionary<Document, DbManager> m_dbHospice;
        public void AddDbManager(Document doc, DbManager db)
        {
            // Add throws if the document is already registered.
            m_dbHospice.Add(doc, db);
        }
        public DbManager GetDbManager(Document doc)
        {
            DbManager db = null;
            // An unregistered document returns null, not an exception.
            m_dbHospice.TryGetValue(doc, out db);
            return db;
        }
        static public PropDbHospice Instance()
        {
           if (m_inst == null)
           {
              m_inst = new PropDbHospice();
           }
           return m_inst;    
        }
        private PropDbHospice()
        {
            m_dbHospice = new Dictionary<Document, DbManager>();
        }
        static private PropDbHospice m_inst;
    }
}
