/*
 * Fills the native property database with one entity per element of the host document and of each
 * linked document. The constructor opens the database and its table and collects the document's
 * link instances, and Export walks the host and then each link. Every entity is keyed by the
 * element's unique id and gets its name, category, family and type names, its parameters and
 * references to its parent and its type. Flags wait in m_elementFlagMap until the end of the walk.
 * While a link is walked, m_RevitLinkInstance and m_childParentMap hold that link's context. Each
 * write builds a temporary native value, selects the attribute and appends the value to the table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;

namespace RVT2LMV
{
    public partial class DbManager
    {
        // Attributes the database keeps for every entity besides the parameters.
        private const string NameCategory = "__name__";
        /// <summary>
        /// The double-underscore names mark internal attributes, while family and type names go
        /// under the visible "Other" group.
        /// </summary>
        private const string CategoryCategory = "__category__";
        private const string FamilyCategory = "Other";
        private const string ParentCategory = "__parent__";
        private const string InstanceOfCategory = "__instanceof__";
        private const string InternalRefCategory = "__internalref__";
        private const string ViewableCategory = "__viewable_in__";
        private const string NodeFlagsCategory = "__node_flags__";

        // Element flags kept in m_elementFlagMap until ExportElementsFlags writes them.
        private const int ElementTypeFlag = 1;
        /// <summary>
        /// The flags are OR-ed, so a nested element type gets 1 | 2 = 3.
        /// </summary>
        private const int NestedFamilyFlag = 2;

        /// <summary>
        /// The database directory is created here, so the caller only has to supply its path.
        /// </summary>
        public unsafe DbManager(Document doc, string rvtPath, string dbPath)
        {
            m_doc = doc;
            m_rvtPath = rvtPath;
            m_dbPath = dbPath;
            Directory.CreateDirectory(dbPath);

            // Built-in parameters the host may not list among an element's parameters.
            m_ForcedParameters = new List<BuiltInParameter>
            {
                BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM,
                BuiltInParameter.ELEM_FAMILY_PARAM,
                BuiltInParameter.ELEM_TYPE_PARAM,
                BuiltInParameter.ELEM_CATEGORY_PARAM,
                BuiltInParameter.IFC_GUID
            };
            // Empty until CacheNestedFamilyRelationship fills it for a document.
            m_childParentMap = new Dictionary<ElementId, ElementId>();
            m_paramGroupCache = new List<List<Tuple<Parameter, Definition>>>();
            m_elementFlagMap = new Dictionary<long, int>();

            m_linkedDocs = new List<RevitLinkInstance>();
            using (var collector = new FilteredElementCollector(doc))
            {
                foreach (RevitLinkInstance link in collector.OfClass(typeof(RevitLinkInstance)))
                {
                    m_linkedDocs.Add(link);
                }
            }

            // The 8- and 96-byte blocks match the sizes of pdb.PropertyDatabase and
            // pdb.PropertyTable. If opening the table at dbPath fails, the error is only logged
            // and construction goes on.
            m_pDB = Module1.CreatePropertyDatabase((pdb.PropertyDatabase*)Module1.AllocateBlock(8UL));
            m_pTable = Module1.CreatePropertyTable((pdb.PropertyTable*)Module1.AllocateBlock(96UL));
            fixed (byte* path = Module1.Utf8(dbPath))
            {
                if (!Module1.AddTableProperty(m_pTable, m_pDB, (sbyte*)path, true))
                    Log.ErrorFormat("Can't open the property database in {0}.", dbPath);
            }
        }

        /// <summary>
        /// Builds the property database of the document and its linked documents.
        /// </summary>
        public void Export()
        {
            // The host document comes first, so its elements already have entities when links are
            // walked.
            ExportDataFromDoc(m_doc);
            foreach (var linkInstance in m_linkedDocs)
            {
                ExportLinkedModelData(m_doc, linkInstance);
            }
            // The linked documents' elements were added after Export_invert wrote the flags.
            ExportElementsFlags();
        }

        public bool IsPropertiesAlreadyAdded(string uniqueId)
        {
            // The table uses 0 to mean that no entity has the key.
            return FindEntityId(uniqueId) != 0L;
        }

        /// <summary>
        /// A missing table or an empty key returns 0 at once, which callers read as "not yet
        /// added".
        /// </summary>
        public unsafe long FindEntityId(string uniqueId)
        {
            if (m_pTable == null || string.IsNullOrEmpty(uniqueId))
                return 0L;

            fixed (byte* key = Module1.Utf8(uniqueId))
            {
                return Module1.FindTableString(m_pTable, 0L, (sbyte*)key);
            }
        }

        /// <summary>
        /// An element whose key already has an entity is skipped, so reaching it twice, as an
        /// instance's type or as itself, writes it once. For Program's wall this writes the name
        /// "Wall 1", the walls category, and "Basic Wall" and "Generic - 200mm" under Other.
        /// </summary>
        private void AddElementToDB(Document doc, Element elem, long parentId, bool isLinkPrototypeDocument)
        {
            var key = GetElementUniqueId(elem);
            if (IsPropertiesAlreadyAdded(key))
                return;

            try
            {
                // Everything the entity is named by is read before it is created, so an element
                // that cannot be read leaves no entity behind.
                var name = elem.Name;
                var category = elem.Category?.Name;
                var typeElem = elem as ElementType;
                // The type is fetched only for instances; for an ElementType the element itself
                // supplies the family and type names.
                Element instanceType = typeElem == null ? doc.GetElement(elem.GetTypeId()) : null;
                var famName = string.Empty;
                var typeName = string.Empty;
                var familyType = typeElem ?? instanceType as ElementType;
                if (familyType != null)
                {
                    famName = familyType.FamilyName;
                    typeName = familyType.Name;
                }
                // With no family name from a type, the special case reads the type if there is
                // one, otherwise the element.
                if (string.IsNullOrEmpty(famName))
                    SetFamNameForSpecialCase(ref famName, (Element)familyType ?? elem);

                // Zero means no entity could be made, for example with the table closed; the
                // element is then dropped with a warning.
                long entId = AddEntity(key);
                if (entId == 0L)
                {
                    Log.WarnFormat("Can't add element {0} to DB.", elem.Id);
                    return;
                }

                AddProperty(entId, NameCategory, "name", 0, name);
                if (!string.IsNullOrEmpty(category))
                    AddProperty(entId, CategoryCategory, "Category", 0, category);
                if (!string.IsNullOrEmpty(famName))
                    AddProperty(entId, FamilyCategory, "Family Name", 0, famName);
                if (!string.IsNullOrEmpty(typeName))
                    AddProperty(entId, FamilyCategory, "Type Name", 0, typeName);

                // Built-ins already written are collected so ExportForcedParameters is told which
                // forced parameters the element listed itself.
                var exportedParameters = new HashSet<BuiltInParameter>();
                foreach (Parameter parameter in elem.Parameters)
                {
                    Definition definition = null;
                    // One failing parameter is logged and skipped while the loop goes on. The
                    // finally disposes the definition and the parameter even when reading them
                    // throws.
                    try
                    {
                        definition = parameter.Definition;
                        ExportParameterValue(entId, parameter, definition, typeName, GetParameterFlags(parameter));
                        var builtIn = (definition as InternalDefinition)?.BuiltInParameter ?? BuiltInParameter.INVALID;
                        if (builtIn != BuiltInParameter.INVALID)
                            exportedParameters.Add(builtIn);
                    }
                    catch (Exception e)
                    {
                        Log.Warn("RVT2LMV::DbManager::AddElementToDB parameter", e);
                    }
                    finally
                    {
                        (definition as IDisposable)?.Dispose();
                        parameter?.Dispose();
                    }
                }
                ExportForcedParameters(entId, elem, exportedParameters, typeName);

                // Only non-zero flags are kept, so m_elementFlagMap holds just nested elements and
                // types, and ExportElementsFlags writes nothing for the rest.
                int flags = 0;
                if (parentId != 0L)
                {
                    AddReference(entId, ParentCategory, "parent", parentId);
                    flags |= NestedFamilyFlag;
                }
                if (typeElem != null)
                    flags |= ElementTypeFlag;
                if (flags != 0)
                    m_elementFlagMap[entId] = flags;

                // The type is written here when the walk has not reached it yet.
                if (instanceType != null)
                {
                    var typeKey = GetElementUniqueId(instanceType);
                    if (!IsPropertiesAlreadyAdded(typeKey))
                        AddElementToDB(doc, instanceType, 0L, isLinkPrototypeDocument);
                    long typeEntId = FindEntityId(typeKey);
                    if (typeEntId != 0L)
                        AddReference(entId, InstanceOfCategory, "instanceof_objid", typeEntId);
                    instanceType.Dispose();
                }
            }
            catch (Exception ex)
            {
                Log.Warn(string.Format("Can't export element {0} to DB.", elem.Id), ex);
            }
        }

        private void ExportExtraMetadata(Document doc)
        {
            // One entity for the document itself carries its title and source file.
            var path = doc == m_doc && !string.IsNullOrEmpty(m_rvtPath) ? m_rvtPath : doc.PathName;
            long entId = AddEntity("document:" + path);
            AddProperty(entId, NameCategory, "name", 0, doc.Title);
            AddProperty(entId, "Document", "Source File", afReadOnly, path);
        }

        /// <summary>
        /// Maps each nested family instance's id to its super component's id. The field is replaced
        /// rather than merged, so it only ever describes the last document cached.
        /// </summary>
        private void CacheNestedFamilyRelationship(Document doc)
        {
            // A fresh map for each document: element ids of different documents overlap.
            var childParentMap = new Dictionary<ElementId, ElementId>();
            using (var collector = new FilteredElementCollector(doc))
            {
                FilteredElementIterator iter = collector.OfClass(typeof(FamilyInstance)).GetElementIterator();
                while (iter.MoveNext())
                {
                    using (var elem = iter.Current)
                    {
                        var parent = (elem as FamilyInstance)?.SuperComponent;
                        if (parent != null)
                            childParentMap[elem.Id] = parent.Id;
                    }
                }
                // The iterator is disposed explicitly, because only the collector is in a using
                // block.
                iter.Dispose();
            }
            m_childParentMap = childParentMap;
        }

        /// <summary>
        /// With no link in progress, m_RevitLinkInstance is null and the element itself is not
        /// added here; only a link instance goes on to the descent below.
        /// </summary>
        private void ExportLinkedModelData(Document doc, Element elem)
        {
            // Inside a link, elements are keyed through the link instance they are reached by.
            if (m_RevitLinkInstance != null && !IsPropertiesAlreadyAdded(elem))
            {
                // Children recorded in the current document's nested map take the nested-family
                // path; all other elements are added without a parent.
                if (m_childParentMap.ContainsKey(elem.Id))
                    AddNestedFamilyToDB(doc, elem, false);
                else
                    AddElementToDB(doc, elem, 0L, false);
            }

            var linkInstance = elem as RevitLinkInstance;
            if (linkInstance == null)
                return;

            // An unloaded link has no document, so it adds nothing beyond the warning.
            var linkDocument = linkInstance.GetLinkDocument();
            if (linkDocument == null)
            {
                Log.WarnFormat("Link instance {0} has no loaded document.", elem.Id);
                return;
            }

            // Both fields are saved and put back in finally, so a link inside a link, or an
            // exception in its walk, returns to the outer link's context.
            var outerLinkInstance = m_RevitLinkInstance;
            var outerChildParentMap = m_childParentMap;
            m_RevitLinkInstance = linkInstance;
            try
            {
                ExportLinkedModelData(linkDocument);
            }
            finally
            {
                m_RevitLinkInstance = outerLinkInstance;
                m_childParentMap = outerChildParentMap;
            }
        }

        private unsafe void ExportParameterValue(long rootEntId, Parameter parameter, Definition definition, string typeName, int flags)
        {
            if (parameter == null || definition == null)
                return;

            // The group's label becomes the attribute category, so parameters are grouped as the
            // host groups them.
            var category = LabelUtils.GetLabelForGroup(definition.GetGroupTypeId());
            switch (parameter.StorageType)
            {
                case StorageType.String:
                    AddProperty(rootEntId, category, definition.Name, flags, parameter.AsString() ?? string.Empty);
                    break;
                case StorageType.Integer:
                    int integer = parameter.AsInteger();
                    // Integers are 4 bytes and doubles 8; the size tells AddNumber how many bytes
                    // to copy from the pointer.
                    AddNumber(rootEntId, category, definition.Name, flags, &integer, 4, false);
                    break;
                case StorageType.Double:
                    double number = parameter.AsDouble();
                    AddNumber(rootEntId, category, definition.Name, flags, &number, 8, false);
                    break;
                case StorageType.ElementId:
                    // An ElementId is stored as its plain integer, not as a reference, because ids
                    // of the host model are not entity ids of the database.
                    int id = parameter.AsElementId().IntegerValue;
                    AddNumber(rootEntId, category, definition.Name, flags, &id, 4, false);
                    break;
                default:
                    // Storage types with no case, such as StorageType.None, write nothing and are
                    // only logged.
                    Log.DebugFormat("Parameter {0} of type {1} has no value.", definition.Name, typeName);
                    break;
            }
        }

        /// <summary>
        /// Links the host element's entity and a linked entity both ways, with label on the host
        /// and reverseLabel on the linked entity. If the host element has no entity yet, nothing is
        /// written in either direction.
        /// </summary>
        private void AddCrossLink(Document doc, ElementId hostId, long linkedEntId, string label, string reverseLabel)
        {
            using (var host = doc.GetElement(hostId))
            {
                long hostEntId = FindEntityId(GetElementUniqueId(host));
                if (hostEntId == 0L)
                    return;
                AddReference(hostEntId, InternalRefCategory, label, linkedEntId);
                AddReference(linkedEntId, InternalRefCategory, reverseLabel, hostEntId);
            }
        }

        /// <summary>
        /// Each flag is written as a 4-byte integer. The map is then cleared, so a second call
        /// writes no duplicates.
        /// </summary>
        private unsafe void ExportElementsFlags()
        {
            foreach (var entry in m_elementFlagMap)
            {
                int flags = entry.Value;
                AddNumber(entry.Key, NodeFlagsCategory, "node_flags", 0, &flags, 4, false);
            }
            m_elementFlagMap.Clear();
        }

        /// <summary>
        /// Records that the entity is drawn in the view. The handle's first word points at the
        /// view's id as a NUL-terminated UTF-8 string.
        /// </summary>
        public unsafe void AddViewableToElement(std.ViewIdHandle* viewId, long entId)
        {
            // A null handle, a null id, a missing table or an entity id of 0 or less writes
            // nothing.
            sbyte* view = viewId != null ? *(sbyte**)viewId : null;
            if (m_pTable == null || view == null || entId <= 0L)
                return;

            sdb.Value* value = NewValue();
            try
            {
                Module1.SetValueFromString(value, view);
                SelectAttribute(ViewableCategory, "viewable_in", 0);
                Module1.SetTableValue(m_pTable, value, entId);
            }
            finally
            {
                FreeValue(value);
            }
        }

        /// <summary>
        /// Every NewValue is paired with FreeValue in a finally, so a failing native call cannot
        /// leak the 8-byte block.
        /// </summary>
        private static unsafe sdb.Value* NewValue()
        {
            return (sdb.Value*)Module1.AllocateBlock(8UL);
        }

        private static unsafe void FreeValue(sdb.Value* value)
        {
            Module1.ReleaseValue(value);
            Module1.delete(value, 8UL);
        }

        // The entity keyed by the external id, added when new; 0 when the database is closed.
        private unsafe long AddEntity(string key)
        {
            if (m_pTable == null)
                return 0L;

            sdb.Value* value = NewValue();
            try
            {
                fixed (byte* text = Module1.Utf8(key))
                {
                    Module1.SetValueFromString(value, (sbyte*)text);
                }
                return Module1.GetTableValue(m_pTable, value);
            }
            finally
            {
                FreeValue(value);
            }
        }

        /// <summary>
        /// Each writer calls this after filling its value and right before passing the value to the
        /// table, which keeps the order the writers share.
        /// </summary>
        private unsafe void SelectAttribute(string category, string name, int flags)
        {
            fixed (byte* categoryText = Module1.Utf8(category))
            fixed (byte* nameText = Module1.Utf8(name))
            {
                Module1.SetTableString(m_pTable, flags, (sbyte*)categoryText, (sbyte*)nameText);
            }
        }

        /// <summary>
        /// A null text is written as an empty string, because Utf8 turns null into a lone NUL
        /// terminator.
        /// </summary>
        private unsafe void AddProperty(long entId, string category, string name, int flags, string text)
        {
            if (m_pTable == null)
                return;

            sdb.Value* value = NewValue();
            try
            {
                fixed (byte* bytes = Module1.Utf8(text))
                {
                    Module1.SetValueFromString(value, (sbyte*)bytes);
                }
                SelectAttribute(category, name, flags);
                Module1.AppendTableValue(m_pTable, value, entId);
            }
            finally
            {
                FreeValue(value);
            }
        }

        // A number of size bytes: 4 an integer, 8 a double or, as a reference, an entity id.
        private unsafe void AddNumber(long entId, string category, string name, int flags, void* number, int size, bool isReference)
        {
            if (m_pTable == null)
                return;

            sdb.Value* value = NewValue();
            try
            {
                Module1.SetValueBuffer(value, number, size, isReference);
                SelectAttribute(category, name, flags);
                Module1.AppendTableValue(m_pTable, value, entId);
            }
            finally
            {
                FreeValue(value);
            }
        }

        private unsafe void AddReference(long entId, string category, string name, long targetEntId)
        {
            // The target's entity id is passed as an 8-byte reference, which ties this entity to
            // the target rather than storing a number.
            AddNumber(entId, category, name, 0, &targetEntId, 8, true);
        }
    }
}
