// Stand-in for the native property database that DbManager fills through Module1's pdb/sdb
// natives. A database keeps attributes, values, entities (with their external ids) and each
// entity's attribute/value pairs; a property table bound to it is the writer that adds them. The
// database is written as JSON into its folder when it is committed (IsDatabaseDirty) or destroyed:
//   objects_attrs.json  [null, {"name","category","type","flags"}, ...]  by attribute id
//   objects_vals.json   [null, value, ...]                                       by value id
//   objects_ids.json    ["", externalId, ...]                                    by entity id
//   objects_avs.json    [attrId, valueId, attrId, valueId, ...]                  all pairs in entity order
//   objects_offs.json   offs[e] .. offs[e + 1] is entity e's slice of avs        (entity count + 2)
// Ids start at 1. Attribute types: 20 string, 2 integer, 3 double, 11 reference to an entity id.
#include "lmvnative.h"
#include <cmath>
#include <cstdio>
#include <cstring>
#include <map>
#include <sys/stat.h>
#include <tuple>
#include <unordered_map>

namespace
{
    enum ValueKind { Empty = 0, String = 20, Integer = 2, Double = 3, Reference = 11 };

    struct ValueState
    {
        ValueKind kind = Empty;
        std::string text;
        int64_t integer = 0;
        double number = 0;
    };

    struct Attribute
    {
        std::string name, category;
        int type;
        int64_t flags;
    };

    struct DatabaseState
    {
        std::string dir;
        bool dirty = false;
        std::vector<Attribute> attributes{Attribute{}};  // index 0 unused
        std::map<std::tuple<std::string, std::string, int, int64_t>, int64_t> attributeIds;
        std::vector<std::string> values{"null"};           // JSON text, index 0 unused
        std::unordered_map<std::string, int64_t> valueIds;
        std::vector<std::string> externalIds{""};          // index 0 unused
        std::unordered_map<std::string, int64_t> entityIds;
        std::vector<std::vector<std::pair<int64_t, int64_t>>> pairs{{}};
    };

    // The writer: the database it is bound to and the attribute its values go to.
    struct TableState
    {
        DatabaseState* db = nullptr;
        std::string name, category;
        int64_t flags = 0;
        bool hasAttribute = false;
    };

    std::string ValueJson(const ValueState& v)
    {
        char buf[40];
        switch (v.kind)
        {
        case String: return lmv_json_string(v.text);
        case Integer:
        case Reference: return std::to_string(v.integer);
        case Double:
            if (!std::isfinite(v.number))
                return "null";
            std::snprintf(buf, sizeof buf, "%.17g", v.number);
            return buf;
        default: return "null";
        }
    }

    bool Write(DatabaseState& db)
    {
        if (db.dir.empty())
            return false;
        std::string attrs = "[null";
        for (size_t i = 1; i < db.attributes.size(); ++i)
        {
            const Attribute& a = db.attributes[i];
            attrs += ",\n{\"name\":" + lmv_json_string(a.name) + ",\"category\":" + lmv_json_string(a.category) +
                     ",\"type\":" + std::to_string(a.type) + ",\"flags\":" + std::to_string(a.flags) + "}";
        }
        std::string vals = "[";
        for (size_t i = 0; i < db.values.size(); ++i)
            vals += (i ? ",\n" : "") + db.values[i];
        std::string ids = "[";
        for (size_t i = 0; i < db.externalIds.size(); ++i)
            ids += (i ? ",\n" : "") + lmv_json_string(db.externalIds[i]);
        std::string avs = "[", offs = "[0";
        int64_t count = 0;
        for (size_t e = 0; e < db.pairs.size(); ++e)
        {
            if (e)
                offs += "," + std::to_string(count);
            for (const auto& p : db.pairs[e])
            {
                avs += (count ? ",\n" : "") + std::to_string(p.first) + "," + std::to_string(p.second);
                count += 2;
            }
        }
        offs += "," + std::to_string(count) + "]";
        std::string base = db.dir + "/";
        bool ok = lmv_write_file(base + "objects_attrs.json", attrs + "]") &&
                  lmv_write_file(base + "objects_vals.json", vals + "]") &&
                  lmv_write_file(base + "objects_ids.json", ids + "]") &&
                  lmv_write_file(base + "objects_avs.json", avs + "]") &&
                  lmv_write_file(base + "objects_offs.json", offs);
        if (ok)
            db.dirty = false;
        return ok;
    }

    ValueState& Value(void* block)
    {
        ValueState*& v = lmv_state<ValueState>(block);
        if (!v)
            v = new ValueState();
        return *v;
    }
}

LMV_EXPORT void* CreatePropertyDatabase(void* block)
{
    lmv_state<DatabaseState>(block) = new DatabaseState();
    return block;
}

// Writes changes not yet on disk, then frees the database.
LMV_EXPORT void DestroyPropertyDatabase(void* block)
{
    DatabaseState*& db = lmv_state<DatabaseState>(block);
    if (!db)
        return;
    if (db->dirty)
        Write(*db);
    delete db;
    db = nullptr;
}

// Open: the database has a folder to be written into.
LMV_EXPORT bool IsDatabaseOpen(void* block)
{
    DatabaseState* db = block ? lmv_state<DatabaseState>(block) : nullptr;
    return db && !db->dir.empty();
}

// Tells whether the database had changes not yet on disk, and writes them: the commit point.
LMV_EXPORT bool IsDatabaseDirty(void* block)
{
    DatabaseState* db = block ? lmv_state<DatabaseState>(block) : nullptr;
    if (!db || !db->dirty)
        return false;
    Write(*db);
    return true;
}

LMV_EXPORT void* CreatePropertyTable(void* block)
{
    lmv_state<TableState>(block) = new TableState();
    return block;
}

LMV_EXPORT void DestroyPropertyTable(void* block)
{
    TableState*& table = lmv_state<TableState>(block);
    delete table;
    table = nullptr;
}

// Binds the table to the database whose files go into folder dir (made when create is set).
LMV_EXPORT bool AddTableProperty(void* tableBlock, void* dbBlock, const char* dir, bool create)
{
    TableState* table = lmv_state<TableState>(tableBlock);
    DatabaseState* db = lmv_state<DatabaseState>(dbBlock);
    if (!table || !db || !dir || !*dir)
        return false;
    struct stat st;
    if (stat(dir, &st) != 0 && !(create && mkdir(dir, 0777) == 0))
        return false;
    db->dir = dir;
    table->db = db;
    return true;
}

// Makes (category, name) with the given flags the attribute that the next values go to.
LMV_EXPORT void SetTableString(void* block, int64_t flags, const char* category, const char* name)
{
    TableState* table = lmv_state<TableState>(block);
    if (!table)
        return;
    table->category = category ? category : "";
    table->name = name ? name : "";
    table->flags = flags;
    table->hasAttribute = true;
}

// The id of the entity whose external id is the (string) value, adding the entity when new;
// 0 when the value is not a string.
LMV_EXPORT int64_t GetTableValue(void* block, void* valueBlock)
{
    TableState* table = lmv_state<TableState>(block);
    ValueState* key = lmv_state<ValueState>(valueBlock);
    if (!table || !table->db || !key || key->kind != String)
        return 0;
    DatabaseState& db = *table->db;
    auto found = db.entityIds.find(key->text);
    if (found != db.entityIds.end())
        return found->second;
    int64_t id = static_cast<int64_t>(db.externalIds.size());
    db.externalIds.push_back(key->text);
    db.pairs.emplace_back();
    db.entityIds.emplace(key->text, id);
    db.dirty = true;
    return id;
}

// Column 0 holds the external ids: the id of the entity with external id s, 0 when absent.
// The stand-in keeps no other column.
LMV_EXPORT int64_t FindTableString(void* block, int64_t column, const char* s)
{
    TableState* table = lmv_state<TableState>(block);
    if (!table || !table->db || column != 0 || !s)
        return 0;
    auto found = table->db->entityIds.find(s);
    return found == table->db->entityIds.end() ? 0 : found->second;
}

namespace
{
    // Adds the pair (current attribute, value) to entity entId, or with once set only when the
    // entity lacks that pair; the value's id, or -1 when nothing can be added.
    int64_t AddPair(void* block, void* valueBlock, int64_t entId, bool once)
    {
        TableState* table = lmv_state<TableState>(block);
        ValueState* v = lmv_state<ValueState>(valueBlock);
        if (!table || !table->db || !table->hasAttribute || !v || v->kind == Empty)
            return -1;
        DatabaseState& db = *table->db;
        if (entId <= 0 || entId >= static_cast<int64_t>(db.pairs.size()))
            return -1;

        auto attrKey = std::make_tuple(table->name, table->category, static_cast<int>(v->kind), table->flags);
        auto attr = db.attributeIds.find(attrKey);
        if (attr == db.attributeIds.end())
        {
            attr = db.attributeIds.emplace(attrKey, static_cast<int64_t>(db.attributes.size())).first;
            db.attributes.push_back(Attribute{table->name, table->category, v->kind, table->flags});
        }

        std::string json = ValueJson(*v);
        std::string valueKey = std::to_string(v->kind) + ":" + json;
        auto val = db.valueIds.find(valueKey);
        if (val == db.valueIds.end())
        {
            val = db.valueIds.emplace(valueKey, static_cast<int64_t>(db.values.size())).first;
            db.values.push_back(json);
        }

        auto pair = std::make_pair(attr->second, val->second);
        auto& list = db.pairs[entId];
        if (once)
            for (const auto& p : list)
                if (p == pair)
                    return val->second;
        list.push_back(pair);
        db.dirty = true;
        return val->second;
    }
}

// Adds the pair (current attribute, value) to entity entId.
LMV_EXPORT int64_t AppendTableValue(void* block, void* valueBlock, int64_t entId)
{
    return AddPair(block, valueBlock, entId, false);
}

// Sets the pair (current attribute, value) on entity entId: added unless the entity has it.
LMV_EXPORT int64_t SetTableValue(void* block, void* valueBlock, int64_t entId)
{
    return AddPair(block, valueBlock, entId, true);
}

// The text is always copied.
LMV_EXPORT void SetValueString(void* block, const char* s, bool /*copy*/)
{
    ValueState& v = Value(block);
    v.kind = String;
    v.text = s ? s : "";
}

// A number from its bytes: 4 bytes an integer; 8 bytes a double, or the id of an entity when
// isReference is set. Other sizes leave the value empty.
LMV_EXPORT void SetValueBuffer(void* block, const void* data, int size, bool isReference)
{
    ValueState& v = Value(block);
    v.kind = Empty;
    if (!data)
        return;
    if (size == 4)
    {
        int32_t i;
        std::memcpy(&i, data, 4);
        v.kind = Integer;
        v.integer = i;
    }
    else if (size == 8 && isReference)
    {
        std::memcpy(&v.integer, data, 8);
        v.kind = Reference;
    }
    else if (size == 8)
    {
        std::memcpy(&v.number, data, 8);
        v.kind = Double;
    }
}

LMV_EXPORT void ReleaseValue(void* block)
{
    ValueState*& v = lmv_state<ValueState>(block);
    delete v;
    v = nullptr;
}
