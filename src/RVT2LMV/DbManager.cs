/*
 * Writes the elements of a Revit document into a native property database held through unmanaged
 * pointers, and tears that database and its caches down on disposal. ExportDataFromDoc exports
 * extra metadata, caches nested family data, then makes one pass over every element. Each element
 * is added at most once, and a nested child is written only after its parent so that it can carry
 * the parent's entity id. An entity key is the element's UniqueId, or an id from
 * DbEntityIdGenerator when a link instance is set or that UniqueId is already used. Cross links
 * between families and element flags are written after the pass, once the entities they refer to
 * exist.
 */
using System;
using System.Collections.Generic;
using Autodesk.ExtractorUtility;
using Autodesk.ExtractorUtility.Helpers;
using Autodesk.Revit.DB;
using DbElemCategories = System.Collections.Generic.Dictionary<long, Autodesk.ExtractorUtility.SubCategory>;
using DbElemFamilyNames = System.Collections.Generic.Dictionary<long, Autodesk.ExtractorUtility.CategoryAndFamilyName>;

namespace RVT2LMV
{
    public partial class DbManager : IDisposable
    {
        #region global cached to reduce OS memory pressure
        /// <summary>
        /// Starts at -1 rather than 0, which FindEntityId results elsewhere in this class treat as
        /// "not found".
        /// </summary>
        private long m_rootEntId = -1L;
        #endregion
        #region build property database
        /// <summary>
        /// Native database and table pointers, owned by this object; ReleaseResources frees them
        /// and resets them to null.
        /// </summary>
        private unsafe pdb.PropertyDatabase* m_pDB;
        private unsafe pdb.PropertyTable* m_pTable;
        private bool m_exportInstanceofAttr;
        private bool m_extendedProperties;
        private DbElemCategories m_elemCategoryTb;
        private DbElemFamilyNames m_famNameTb;
        /// <summary>
        /// Groups of (parameter, definition) pairs; ClearPramGroupCache disposes both members of
        /// each pair.
        /// </summary>
        private List<List<Tuple<Parameter, Definition>>> m_paramGroupCache;
        private Dictionary<string, long> m_propKeyMap = null; // prop key and refernce count
        private Dictionary<string, double> m_linkedDocMap;
        private List<string> m_exportedViewIds;
        private Dictionary<string, ElementId> m_allViews;
        /// <summary>
        /// Cleared and dropped by FreeUnmanagedMemory together with the other lookup maps.
        /// </summary>
        private Dictionary<long, int> m_elementFlagMap;
        private Dictionary<ForgeTypeId, double> m_unitsAccuracyCache;
        List<RevitLinkInstance> m_linkedDocs;
        List<ModelInformation> m_linkedDocInfo;
        string m_dbPath;
        string m_rvtPath;
        string m_indexJsonPath;
        Document m_doc;
        Units m_units;
        public string DBPath { get { return m_dbPath; } }
        public List<ModelInformation> LinkedDocInfo { get { return m_linkedDocInfo; } }
        /// <summary>
        /// When null, elements are keyed by their plain UniqueId where it is still free; when set,
        /// keys come from DbEntityIdGenerator for this link instance.
        /// </summary>
        private RevitLinkInstance m_RevitLinkInstance = null;
        /// <summary>
        /// Maps a nested child element id to its parent element id; AddElementToDB uses membership
        /// here to choose the nested path.
        /// </summary>
        private IDictionary<ElementId, ElementId> m_childParentMap;
        /// <summary>
        /// Built-in parameters written by ExportForcedParameters unless they were already exported
        /// for the element.
        /// </summary>
        private List<BuiltInParameter> m_ForcedParameters;
        private Dictionary<string, string> m_typeFilePair;
        private long m_hyperlinkAttribute;
        private int m_parameterGroupIndexIdentity;
        private RvtExtractorUtils.REUtils m_reInst;

        /// <summary>
        /// Flag bit returned by GetParameterFlags for read-only parameters.
        /// </summary>
        private static int afReadOnly = 8;
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(DbManager));

        /// <summary>
        /// The table is destroyed and freed before the database. Each pointer is set to null after
        /// release, so a second call skips both.
        /// </summary>
        private unsafe void ReleaseResources()
        {
            pdb.PropertyTable* table = m_pTable;
            if (table != null)
            {
                Module1.DestroyPropertyTable(table);
                Module1.delete(table, 96UL);
                m_pTable = null;
            }

            pdb.PropertyDatabase* database = m_pDB;
            if (database != null)
            {
                Module1.DestroyPropertyDatabase(database);
                Module1.delete(database, 8UL);
                m_pDB = null;
            }

            FreeUnmanagedMemory();

            // Each link instance is disposed here, and null entries are skipped.
            foreach (var linkInstance in m_linkedDocs)
            {
                linkInstance?.Dispose();
            }
        }

        public unsafe void BeginTransaction()
        {
            Module1.IsDatabaseOpen(m_pDB);
        }

        public unsafe void CommitTransaction()
        {
            Module1.IsDatabaseDirty(m_pDB);
        }

        /// <summary>
        /// Each map is cleared and then set to null, so calling this again finds nothing left to
        /// clear. The parameter group cache is emptied but keeps its outer list.
        /// </summary>
        public void FreeUnmanagedMemory()
        {
            if (m_elemCategoryTb != null)
            {
                m_elemCategoryTb.Clear();
                m_elemCategoryTb = null;
            }
            if (m_famNameTb != null)
            {
                m_famNameTb.Clear();
                m_famNameTb = null;
            }
            if (m_propKeyMap != null)
            {
                m_propKeyMap.Clear();
                m_propKeyMap = null;
            }
            if (m_linkedDocMap != null)
            {
                m_linkedDocMap.Clear();
                m_linkedDocMap = null;
            }
            if (m_elementFlagMap != null)
            {
                m_elementFlagMap.Clear();
                m_elementFlagMap = null;
            }
            ClearPramGroupCache();
        }

        /// <summary>
        /// Metadata export and nested family caching run before the element pass in Export_invert.
        /// </summary>
        private void ExportDataFromDoc(Document doc)
        {
            ExportExtraMetadata(doc);
            CacheNestedFamilyRelationship(doc);
            Export_invert(doc);
        }

        private void AddElementToDB(Document doc, Element elem, bool isLinkPrototypeDocument)
        {
            // The duplicate check comes first, so an element reached both by the iterator and as
            // another element's parent is written only once.
            if (IsPropertiesAlreadyAdded(elem))
                return;

            // Nested children go through the parent lookup; all others are written with parent
            // id 0.
            if (m_childParentMap.ContainsKey(elem.Id))
                AddNestedFamilyToDB(doc, elem, isLinkPrototypeDocument);
            else
                AddElementToDB(doc, elem, 0L, isLinkPrototypeDocument);
        }

        /// <summary>
        /// Resolves the parent's entity id in the same way the parent was keyed. For a linked
        /// document that is not a link prototype, the id comes from DbEntityIdGenerator for
        /// m_RevitLinkInstance; otherwise the parent's UniqueId is used. Example: child C has
        /// parent P, and P is not yet written. The first lookup returns 0, so P is added, which may
        /// in turn climb to P's own parent. The second lookup then returns P's id, and C is written
        /// under it.
        /// </summary>
        private void AddNestedFamilyToDB(Document doc, Element elem, bool isLinkPrototypeDocument)
        {
            if (elem != null && m_childParentMap.ContainsKey(elem.Id))
            {
                var elemOfParent = doc.GetElement(m_childParentMap[elem.Id]);
                if (elemOfParent != null)
                {
                    try
                    {
                        long parentId;
                        if (!isLinkPrototypeDocument && doc.IsLinked)
                        {
                            parentId = FindEntityId(DbEntityIdGenerator.GenerateDbEntityId(m_RevitLinkInstance, elemOfParent));
                        }
                        else
                        {
                            parentId = FindEntityId(elemOfParent.UniqueId);
                        }

                        if (parentId == 0)
                        {
                            AddElementToDB(doc, elemOfParent, isLinkPrototypeDocument);
                            if (!isLinkPrototypeDocument && doc.IsLinked)
                            {
                                parentId = FindEntityId(DbEntityIdGenerator.GenerateDbEntityId(m_RevitLinkInstance, elemOfParent));
                            }
                            else
                            {
                                parentId = FindEntityId(elemOfParent.UniqueId);
                            }
                            // If the parent still cannot be found after adding it, the child is
                            // skipped with a warning and is not written with parent id 0.
                            if (parentId == 0)
                            {
                                Log.WarnFormat("Can't export parent to DB for element: {0}", elem.Id);
                                return;
                            }
                        }
                        AddElementToDB(doc, elem, parentId, isLinkPrototypeDocument);
                    }
                    finally
                    {
                        // The parent element fetched here is disposed on every path, including the
                        // early return.
                        elemOfParent?.Dispose();
                    }
                }
            }
        }

        bool IsPropertiesAlreadyAdded(Element elem)
        {
            // The check uses the key from GetElementUniqueId, so once an element's plain UniqueId
            // is taken, the check runs against the generated id.
            return IsPropertiesAlreadyAdded(GetElementUniqueId(elem));
        }

        private void Export_invert(Document doc)
        {
            int processedCount = 0;
            Element elem = null;
            FilteredElementIterator elemIter = null;

            var begin = DateTime.UtcNow;
            try
            {
                // A type filter OR-ed with its inverted form matches every element, both types and
                // instances.
                using (ElementIsElementTypeFilter filterForTypeElements = new ElementIsElementTypeFilter())
                using (ElementIsElementTypeFilter filterForNonTypeElements = new ElementIsElementTypeFilter(true))
                using (LogicalOrFilter predicate = new LogicalOrFilter(filterForTypeElements, filterForNonTypeElements))
                using (FilteredElementCollector collector = new FilteredElementCollector(doc))
                {
                    elemIter = collector.WherePasses(predicate).GetElementIterator();
                    while (elemIter.MoveNext())
                    {
                        // Each element is disposed at the end of its iteration.
                        using (elem = elemIter.Current)
                        {
                            var isLinkDoc = doc.IsLinked;
                            AddElementToDB(doc, elem, isLinkDoc);
                            if (isLinkDoc)
                            {
                                ExportLinkedModelData(doc, elem);
                            }
                            ++processedCount;
                            // Progress is logged every 100,000 elements, with the time elapsed
                            // since the pass began.
                            if (processedCount % 100000 == 0)
                            {
                                var t = DateTime.UtcNow - begin;
                                Log.InfoFormat("Adding {0} elements took {1}.", processedCount, t);
                            }
                        }
                    }
                    elemIter?.Dispose();

                    // Runs after every element is added, because it keeps only families whose
                    // entity id lookup is nonzero.
                    ExportNestedFamilyRelationship(doc);
                    ExportElementsFlags();
                }
            }
            catch (Exception ex)
            {
                // On any failure the remaining elements, cross links and flags are skipped. The
                // timing log below still reports how many elements were processed.
                Log.Error("RVT2LMV::DbManager::Export_invert", ex);
            }
            var spend = DateTime.UtcNow - begin;
            Log.InfoFormat("Export by invert filter costs: {0} for {1} elements.", spend, processedCount);
        }

        /// <summary>
        /// Runs only when a link instance is set. Nested family data for the linked document is
        /// cached first, then every non-null element goes to the two-argument overload. A failure
        /// stops the pass and is logged.
        /// </summary>
        private void ExportLinkedModelData(Document linkDocument)
        {
            Element elem = null;
            FilteredElementIterator elemIter = null;
            if (m_RevitLinkInstance != null)
            {
                try
                {
                    CacheNestedFamilyRelationship(linkDocument);
                    using (ElementIsElementTypeFilter filterForTypeElements = new ElementIsElementTypeFilter())
                    using (ElementIsElementTypeFilter filterForNonTypeElements = new ElementIsElementTypeFilter(true))
                    using (LogicalOrFilter predicate = new LogicalOrFilter(filterForTypeElements, filterForNonTypeElements))
                    using (FilteredElementCollector collector = new FilteredElementCollector(linkDocument))
                    {
                        elemIter = collector.WherePasses(predicate).GetElementIterator();
                        while (elemIter.MoveNext())
                        {
                            using (elem = elemIter.Current)
                            {
                                if (elem == null)
                                    continue;
                                ExportLinkedModelData(linkDocument, elem);
                            }
                        }
                        elemIter?.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("RVT2LMV::DbManager::ExportLinkedModelData", ex);
                }
            }
        }
       
        /// <summary>
        /// Example: a read-only forced parameter gets flags 8 | 1 = 9, and a writable one gets 1. A
        /// parameter missing on the element is skipped, and the finally block still disposes it. A
        /// failure is logged and the loop moves on to the next parameter.
        /// </summary>
        private void ExportForcedParameters(long rootEntId, Element element, HashSet<BuiltInParameter> exportedParameters, string typeName)
        {
            Parameter parameter = null;
            Definition definition = null;
            foreach (var parameterId in m_ForcedParameters)
            {
                if (exportedParameters.Contains(parameterId))
                    continue;

                parameter = null;
                definition = null;
                try
                {
                    parameter = element.get_Parameter(parameterId);
                    if (parameter == null) continue;
                    int flags = GetParameterFlags(parameter) | 1;
                    definition = parameter.Definition;
                    ExportParameterValue(rootEntId, parameter, definition, typeName, flags);
                }
                catch (Exception e)
                {
                    Log.Warn("RVT2LMV::DbManager::ExportForcedParameters", e);
                }
                finally
                {
                    (definition as IDisposable)?.Dispose();
                    parameter?.Dispose();
                }
            }
        }

        string GetElementUniqueId(Element elem)
        {
            // A null element maps to an empty string.
            if (elem == null)
                return string.Empty;

            // Example: with no link instance and a free UniqueId, the UniqueId itself is the key.
            // If that UniqueId is already used, the generated id is returned instead.
            var elemUniqueId = elem.UniqueId;
            // Without a link instance the plain UniqueId is used while it is still free;
            // otherwise the id comes from DbEntityIdGenerator.
            if (m_RevitLinkInstance == null && !IsPropertiesAlreadyAdded(elemUniqueId))
                return elemUniqueId;

            return DbEntityIdGenerator.GenerateDbEntityId(m_RevitLinkInstance, elem);
        }

        /// <summary>
        /// famName is left unchanged when elem is null.
        /// </summary>
        void SetFamNameForSpecialCase(ref string famName, Element elem)
        {
            if (elem != null)
            {
                famName = elem.Name;
            }
        }

        private void ExportNestedFamilyRelationship(Document doc)
        {
            FilteredElementCollector systemCollector = new FilteredElementCollector(doc);
            // gather all families
            FilteredElementIterator iter = systemCollector.OfClass(typeof(FamilyInstance)).GetElementIterator();
            while (iter.MoveNext())
            {
                Element elem = iter.Current;
                FamilyInstance family = elem as FamilyInstance;
                // Only instances already written under their plain UniqueId take part; lookups
                // here do not use generated link ids.
                if (family != null && FindEntityId(family.UniqueId) != 0L)
                {
                    ICollection<ElementId> ids = family.GetSubComponentIds();
                    using (var itb = ids.GetEnumerator())
                    {
                        while (itb.MoveNext())
                        {
                            ElementId id = itb.Current;
                            using (var subFam = doc.GetElement(id))
                            {
                                FamilyInstance sub = subFam as FamilyInstance;
                                if (sub == null) continue;
                                long subEID = FindEntityId(sub.UniqueId);
                                // Sub-components that are not family instances or have no entity
                                // are skipped; the using block still disposes them.
                                if (subEID == 0) continue;

                                AddCrossLink(doc, family.Id, subEID, "Sub Family", "Host Family");
                            }
                        }
                    }
                }
                elem?.Dispose();
            }
            iter?.Dispose();
            systemCollector?.Dispose();
            Log.Info("Export of nested family relationships finished.");
        }

        private int GetParameterFlags(Parameter parameter)
        {
            if (parameter == null)
                return 0;

            try
            {
                // If IsReadOnly throws, the failure is logged and the parameter is treated as
                // writable (0).
                return parameter.IsReadOnly ? afReadOnly : 0;
            }
            catch (Exception e)
            {
                Log.Warn("Can't obtain IsReadOnly state of a parameter.", e);
                return 0;
            }
        }

        /// <summary>
        /// Disposes the definition (when disposable) and the parameter in each pair, then empties
        /// each group while keeping the outer list.
        /// </summary>
        private void ClearPramGroupCache()
        {
            Parameter parameter = null;
            foreach (var paramGroup in m_paramGroupCache)
            {
                foreach (var paramTuple in paramGroup)
                {
                    (paramTuple.Item2 as IDisposable)?.Dispose();
                    parameter = paramTuple.Item1;
                    parameter?.Dispose();
                }
                paramGroup.Clear();
            }
        }
        #endregion

        /// <summary>
        /// Called with false, this does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                ReleaseResources();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

}
