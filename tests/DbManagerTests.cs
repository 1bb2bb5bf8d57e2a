/*
 * Tests the export of a model's elements into the property database. Each test builds an in-memory
 * document, runs DbManager's Export and CommitTransaction through Build into a fresh temporary
 * folder, then reads the written JSON files back through Db and checks the pairs each entity
 * received. Entities are looked up by the key they were written under: an element's UniqueId or,
 * for linked elements, the id DbEntityIdGenerator gives for the link instance and the element. The
 * tests cover parameters and their groups, type and nesting links, elements reached twice, an
 * element whose name cannot be read, and nested elements inside one or more link instances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Xml;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Xunit;

namespace RVT2LMV.Tests
{
    public class DbManagerTests
    {
        // The written database read back: each entity's (category, name, flags, value) pairs.
        private class Db
        {
            /// <summary>
            /// Entity keys in written order, so an entity's id is the index of its key.
            /// </summary>
            public string[] Ids;
            /// <summary>
            /// m_attrs holds one element per attribute (category, name, flags) and m_vals one per
            /// value; both are indexed through m_avs.
            /// </summary>
            private readonly XElement[] m_attrs, m_vals;
            /// <summary>
            /// m_avs is a flat list of (attribute index, value index) pairs. m_offs gives, for each
            /// entity id, the position in m_avs where that entity's pairs start, so entity id ends
            /// where id + 1 starts and the list needs one offset past the last entity.
            /// </summary>
            private readonly int[] m_avs, m_offs;

            public Db(string dir)
            {
                // Every file is read whole here, so Build can delete the folder as soon as the
                // constructor returns.
                Ids = Read(dir, "objects_ids.json").Select(e => e.Value).ToArray();
                m_attrs = Read(dir, "objects_attrs.json");
                m_vals = Read(dir, "objects_vals.json");
                m_avs = Read(dir, "objects_avs.json").Select(e => (int)e).ToArray();
                m_offs = Read(dir, "objects_offs.json").Select(e => (int)e).ToArray();
            }

            /// <summary>
            /// Gives -1 for a key that was never written, which the tests use to show that an
            /// element was skipped; the tests expect written entities at positions above zero.
            /// </summary>
            public long Id(string key) => Array.IndexOf(Ids, key);

            public List<(string Category, string Name, int Flags, string Value)> Pairs(long id)
            {
                var pairs = new List<(string, string, int, string)>();
                // Steps two entries at a time through this entity's range; for example, offsets 4
                // and 10 give the three pairs at positions 4/5, 6/7 and 8/9.
                for (int i = m_offs[id]; i < m_offs[id + 1]; i += 2)
                {
                    var attr = m_attrs[m_avs[i]];
                    // The explicit conversions need category, name and flags on every attribute;
                    // an absent flags element makes the int cast throw.
                    pairs.Add(((string)attr.Element("category"), (string)attr.Element("name"), (int)attr.Element("flags"), m_vals[m_avs[i + 1]].Value));
                }
                return pairs;
            }

            /// <summary>
            /// Every value the entity holds under that attribute name, in written order and across
            /// all categories; empty when there is none.
            /// </summary>
            public string[] Values(long id, string name) => Pairs(id).Where(p => p.Name == name).Select(p => p.Value).ToArray();

            private static XElement[] Read(string dir, string file)
            {
                // JsonReaderWriterFactory maps the JSON to XML, where each member of the top-level
                // array becomes one child of the root; XmlDictionaryReaderQuotas.Max lifts the
                // reader's size limits.
                var bytes = File.ReadAllBytes(Path.Combine(dir, file));
                using (var reader = JsonReaderWriterFactory.CreateJsonReader(bytes, XmlDictionaryReaderQuotas.Max))
                    return XElement.Load(reader).Elements().ToArray();
            }
        }

        /// <summary>
        /// Reading this instance's Name throws, so writing the element fails.
        /// </summary>
        private class UnreadableInstance : FamilyInstance
        {
            public override string Name => throw new InvalidOperationException("unreadable");
        }

        /// <summary>
        /// A new GUID per call keeps repeated or parallel runs from sharing an output folder.
        /// </summary>
        private static string NewDir() => Path.Combine(Path.GetTempPath(), "dbtest-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The callback runs after Export has assigned entity ids but before CommitTransaction, so
        /// it can look ids up and add to an entity. The manager is disposed before the files are
        /// read.
        /// </summary>
        private static Db Build(Document doc, Action<DbManager> use = null)
        {
            var dir = NewDir();
            using (var dbManager = new DbManager(doc, doc.PathName, dir))
            {
                dbManager.Export();
                use?.Invoke(dbManager);
                dbManager.CommitTransaction();
            }
            var db = new Db(dir);
            Directory.Delete(dir, true);
            return db;
        }

        /// <summary>
        /// The family is added first so that the symbol's Family is an element of the document.
        /// </summary>
        private static FamilySymbol AddSymbol(Document doc, string family, string type)
        {
            var fam = doc.AddElement(new Family { Name = family });
            return doc.AddElement(new FamilySymbol { Name = type, Family = fam });
        }

        [Fact]
        public unsafe void ExportWritesElementsTypesParametersAndNestedFamilies()
        {
            // The wall gets one grouped parameter, one without a group and one hidden one. The
            // desk host and its drawer share one symbol, and the drawer is the host's
            // sub-component.
            var doc = new Document("/models/house.rvt");
            var wall = doc.AddElement(new Wall { Name = "Basic Wall", Category = Category.GetCategory(doc, BuiltInCategory.OST_Walls) });
            wall.AddParameter(new Parameter(new InternalDefinition("Area", groupTypeId: new ForgeTypeId("autodesk.parameter.group:dimensions-1.0.0")), 12.5, true));
            wall.AddParameter(new Parameter("Comments", "north side"));
            wall.AddHiddenParameter(new Parameter(BuiltInParameter.IFC_GUID, "3xYz", true));
            var desk = AddSymbol(doc, "Desk", "Desk 120");
            var host = doc.AddElement(new FamilyInstance { Name = "Desk", Symbol = desk });
            var drawer = doc.AddElement(new FamilyInstance { Name = "Drawer", Symbol = desk });
            host.AddSubComponent(drawer);

            // Set inside the callback, while the manager still resolves element keys to ids.
            long drawerId = 0;
            var db = Build(doc, dbManager =>
            {
                // An unknown key gives 0 here, unlike Db.Id, which gives -1.
                Assert.Equal(0L, dbManager.FindEntityId("no-such-element"));
                drawerId = dbManager.FindEntityId(drawer.UniqueId);
                // The view handle's first word points at the view id; a second call adds nothing.
                var view = System.Text.Encoding.UTF8.GetBytes("view-3d\0");
                fixed (byte* text = view)
                {
                    byte* chars = text;
                    // handle is the address of the local chars, so the struct's first word is the
                    // pointer to the zero-terminated UTF-8 text; fixed keeps the bytes in place
                    // while the manager reads them.
                    var handle = (std.ViewIdHandle*)&chars;
                    dbManager.AddViewableToElement(handle, drawerId);
                    dbManager.AddViewableToElement(handle, drawerId);
                }
            });

            long wallId = db.Id(wall.UniqueId), hostId = db.Id(host.UniqueId), deskId = db.Id(desk.UniqueId);
            // The id handed out during the export equals the entity's position among the written
            // keys.
            Assert.Equal(db.Id(drawer.UniqueId), drawerId);
            Assert.True(wallId > 0 && hostId > 0 && deskId > 0 && drawerId > 0);
            // No key is written twice.
            Assert.Equal(db.Ids.Length, db.Ids.Distinct().Count());

            var wallPairs = db.Pairs(wallId);
            Assert.Contains(("__name__", "name", 0, "Basic Wall"), wallPairs);
            Assert.Contains(("__category__", "Category", 0, "Walls"), wallPairs);
            // Area's group type id puts it under Dimensions, while Comments, without a group, goes
            // under Other. Area and the hidden IFC_GUID, both built with true as third argument,
            // are expected with flags 8 and 9, and Comments with 0.
            Assert.Contains(("Dimensions", "Area", 8, "12.5"), wallPairs);
            Assert.Contains(("Other", "Comments", 0, "north side"), wallPairs);
            Assert.Contains(("Other", "IFC_GUID", 9, "3xYz"), wallPairs);

            // The drawer's type and nesting links: parent and Host Family hold the host's entity
            // id, and instanceof_objid holds the symbol's, all as decimal text.
            Assert.Equal(new[] { "Desk" }, db.Values(drawerId, "Family Name"));
            Assert.Equal(new[] { "Desk 120" }, db.Values(drawerId, "Type Name"));
            Assert.Equal(new[] { hostId.ToString() }, db.Values(drawerId, "parent"));
            Assert.Equal(new[] { deskId.ToString() }, db.Values(drawerId, "instanceof_objid"));
            Assert.Equal(new[] { hostId.ToString() }, db.Values(drawerId, "Host Family"));
            Assert.Equal(new[] { drawerId.ToString() }, db.Values(hostId, "Sub Family"));
            // The host is at top level, so it gets no parent pair.
            Assert.Empty(db.Values(hostId, "parent"));
            // The handle's text without its terminating zero, written once despite the two calls.
            Assert.Equal(new[] { "view-3d" }, db.Values(drawerId, "viewable_in"));
            // The instance and the type are expected with different node_flags: 2 for the drawer
            // and 1 for the symbol.
            Assert.Equal(new[] { "2" }, db.Values(drawerId, "node_flags"));
            Assert.Equal(new[] { "1" }, db.Values(deskId, "node_flags"));
        }

        [Fact]
        public void ElementReachedTwiceIsWrittenOnceAndUnwritableParentSkipsItsChild()
        {
            var doc = new Document("/models/nested.rvt");
            var symbol = AddSymbol(doc, "Cabinet", "Tall");
            // The children come before their parents, so each parent is first reached through
            // the child and then again by the walk.
            var child = doc.AddElement(new FamilyInstance { Name = "Shelf", Symbol = symbol });
            var orphan = doc.AddElement(new FamilyInstance { Name = "Hinge", Symbol = symbol });
            var parent = doc.AddElement(new FamilyInstance { Name = "Cabinet", Symbol = symbol });
            var unreadable = doc.AddElement(new UnreadableInstance { Symbol = symbol });
            parent.AddSubComponent(child);
            unreadable.AddSubComponent(orphan);
            var after = doc.AddElement(new Wall { Name = "After" });

            var db = Build(doc);

            long parentId = db.Id(parent.UniqueId), symbolId = db.Id(symbol.UniqueId);
            // A single name for the parent and for the symbol, each reached more than once, shows
            // that each was written once.
            Assert.Equal(new[] { "Cabinet" }, db.Values(parentId, "name"));
            Assert.Equal(new[] { "Tall" }, db.Values(symbolId, "name"));
            Assert.Equal(new[] { parentId.ToString() }, db.Values(db.Id(child.UniqueId), "parent"));

            // Reading the unreadable instance's name throws, so it is not written, and its
            // sub-component is skipped with it. The wall added after them is still written, so the
            // failure does not end the walk.
            Assert.Equal(-1, db.Id(unreadable.UniqueId));
            Assert.Equal(-1, db.Id(orphan.UniqueId));
            Assert.True(db.Id(after.UniqueId) > 0);
        }

        [Fact]
        public void LinkedElementsAreKeyedThroughTheirLinkInstance()
        {
            var linkDoc = new Document("/models/structure.rvt");
            var beam = AddSymbol(linkDoc, "Beam", "W12");
            var frame = linkDoc.AddElement(new FamilyInstance { Name = "Frame", Symbol = beam });
            var brace = linkDoc.AddElement(new FamilyInstance { Name = "Brace", Symbol = beam });
            frame.AddSubComponent(brace);

            var doc = new Document("/models/site.rvt");
            // Two instances of one linked document, so each linked element is expected twice, once
            // per link instance.
            var first = doc.AddElement(new RevitLinkInstance(linkDoc, Transform.Identity));
            var second = doc.AddElement(new RevitLinkInstance(linkDoc, Transform.Identity));

            var db = Build(doc);

            // A linked element is not written under its own UniqueId, while the link instance
            // itself is.
            Assert.Equal(-1, db.Id(frame.UniqueId));
            Assert.True(db.Id(first.UniqueId) > 0);
            foreach (var link in new[] { first, second })
            {
                // Within each link instance, parent and instanceof_objid point at entities keyed
                // through that same instance, not the other one.
                long frameId = db.Id(DbEntityIdGenerator.GenerateDbEntityId(link, frame));
                long braceId = db.Id(DbEntityIdGenerator.GenerateDbEntityId(link, brace));
                Assert.True(frameId > 0 && braceId > 0);
                Assert.Equal(new[] { frameId.ToString() }, db.Values(braceId, "parent"));
                Assert.Equal(new[] { db.Id(DbEntityIdGenerator.GenerateDbEntityId(link, beam)).ToString() }, db.Values(frameId, "instanceof_objid"));
            }
        }

        // A linked copy of the host shares its UniqueIds (the stand-in takes them from the path)
        // and lists each nested child before its parent: every level is written under the
        // link's key, with its parent.
        [Fact]
        public void LinkedCopyOfTheHostKeepsEveryNestedLevel()
        {
            // Builds a symbol and three instances listed child first: Brace inside Frame inside
            // Truss.
            FamilyInstance[] Model(Document d)
            {
                var symbol = AddSymbol(d, "Truss", "T1");
                var levels = new[] { "Brace", "Frame", "Truss" }.Select(n => d.AddElement(new FamilyInstance { Name = n, Symbol = symbol })).ToArray();
                levels[1].AddSubComponent(levels[0]);
                levels[2].AddSubComponent(levels[1]);
                return levels;
            }
            var doc = new Document("/models/tower.rvt");
            Model(doc);
            var copy = new Document("/models/tower.rvt");
            var linked = Model(copy);
            var link = doc.AddElement(new RevitLinkInstance(copy, Transform.Identity));

            var db = Build(doc);

            // Every level must be written under its link key, even though the host holds elements
            // with the same UniqueIds.
            long[] ids = linked.Select(l => db.Id(DbEntityIdGenerator.GenerateDbEntityId(link, l))).ToArray();
            Assert.True(ids.All(id => id > 0));
            Assert.Equal(new[] { ids[1].ToString() }, db.Values(ids[0], "parent"));
            Assert.Equal(new[] { ids[2].ToString() }, db.Values(ids[1], "parent"));
        }
    }
}
