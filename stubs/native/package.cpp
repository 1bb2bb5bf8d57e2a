// Stand-in for the native package writer: a package is a folder of JSON files. Geometry goes
// into packs (geometry_<n>.json), the instance tree into instance_tree.json, cameras into
// cameras.json, the scene box and unit into metadata.json and the materials that the material
// natives gathered into materials.json. Packs are written when full and by FlushGeometry; the
// other files when the package closes.
#include "lmvnative.h"
#include <algorithm>
#include <cmath>
#include <cstdio>
#include <filesystem>
#include <memory>
#include <set>
#include <system_error>

namespace
{
    // One mesh (triangles) or polyline (points in order) of a geometry pack.
    struct GeometryEntry
    {
        std::string name;
        uint32_t material = 0;
        uint32_t vertexCount = 0;
        bool hasNormals = false;
        bool hasUvs = false;
        bool isLines = false;
        std::vector<float> vertices;
        std::vector<float> normals;
        std::vector<float> uvs;
        std::vector<uint32_t> triangles;
    };

    struct GeometryStream
    {
        const PackageState* package = nullptr;
        uint64_t perPack = 0;              // geometries in one pack; 0 for no limit
        int packCount = 0;                 // packs written so far
        std::vector<GeometryEntry> pack;   // the pack being filled
        std::set<std::string> names;       // every geometry name of the package
    };

    struct TreeNode
    {
        std::string name;
        uint64_t dbId = 0;
        bool hasTransform = false;
        float transform[12] = {};          // basis X, Y, Z and translation
        std::vector<std::string> geometry; // names of the geometries the node draws
        std::vector<std::unique_ptr<TreeNode>> children;
    };

    struct TreeStream
    {
        std::vector<std::unique_ptr<TreeNode>> roots;
    };

    struct CameraState
    {
        int projection = 0;                // ICameraDefinition.Projection: 0 perspective, 1 orthographic
        float position[3] = {};
        float target[3] = {};
        float fieldOfView = 0;
        bool hasBounds = false;
        float bounds[3] = {};
    };

    struct MetadataState
    {
        std::string unit;
        bool hasRange = false;
        double min[3] = {};
        double max[3] = {};
    };

    struct Float3State { float v[3] = {}; };
    struct Double3State { double v[3] = {}; };
    struct AffineState { float m[12] = {}; };

    std::string number(double value)
    {
        if (!std::isfinite(value))
            return "null";
        char buf[32];
        std::snprintf(buf, sizeof buf, "%.9g", value);
        return buf;
    }

    template <typename T> std::string numbers(const T* values, size_t count)
    {
        std::string out = "[";
        for (size_t i = 0; i < count; ++i)
        {
            if (i)
                out += ",";
            out += number(values[i]);
        }
        return out + "]";
    }

    std::string numbers(const std::vector<float>& values) { return numbers(values.data(), values.size()); }

    std::string numbers(const std::vector<uint32_t>& values)
    {
        std::string out = "[";
        for (size_t i = 0; i < values.size(); ++i)
            out += (i ? "," : "") + std::to_string(values[i]);
        return out + "]";
    }
}

struct PackageStreams
{
    GeometryStream geometry;
    TreeStream tree;
    std::vector<std::string> cameras;
    MetadataState metadata;
    // The handles that the Open/Get natives return: each holds the address of its state.
    void* geometryHandle = &geometry;
    void* treeHandle = &tree;
    void* camerasHandle = &cameras;
    void* metadataHandle = &metadata;
};

namespace
{
    PackageState* package_of(void* package)
    {
        return package ? lmv_state<PackageState>(package) : nullptr;
    }

    template <typename T> T* state_or_create(void* block)
    {
        if (!lmv_state<T>(block))
            lmv_state<T>(block) = new T();
        return lmv_state<T>(block);
    }

    // Sets the three values of a point, direction or size held in the block.
    template <typename T, typename V> void* set_three(void* block, V x, V y, V z)
    {
        T* state = state_or_create<T>(block);
        state->v[0] = x;
        state->v[1] = y;
        state->v[2] = z;
        return block;
    }

    template <typename T> void release(void* block)
    {
        if (!block)
            return;
        delete lmv_state<T>(block);
        lmv_state<T>(block) = nullptr;
    }

    // Writes the pack being filled as the next geometry_<n>.json; an empty pack writes nothing.
    bool write_pack(GeometryStream& stream)
    {
        if (stream.pack.empty())
            return true;
        std::string text = "{\"pack\":" + std::to_string(stream.packCount) + ",\"geometries\":[";
        for (size_t i = 0; i < stream.pack.size(); ++i)
        {
            const GeometryEntry& g = stream.pack[i];
            text += i ? ",\n" : "\n";
            text += "{\"name\":" + lmv_json_string(g.name) + ",\"material\":" + std::to_string(g.material);
            if (g.isLines)
                text += ",\"kind\":\"polyline\",\"points\":" + numbers(g.vertices);
            else
            {
                text += ",\"kind\":\"mesh\",\"vertices\":" + numbers(g.vertices);
                if (g.hasNormals)
                    text += ",\"normals\":" + numbers(g.normals);
                if (g.hasUvs)
                    text += ",\"uvs\":" + numbers(g.uvs);
                text += ",\"triangles\":" + numbers(g.triangles);
            }
            text += "}";
        }
        text += "\n]}\n";
        std::string path = stream.package->dir + "/geometry_" + std::to_string(stream.packCount) + ".json";
        stream.pack.clear();
        stream.packCount++;
        return lmv_write_file(path, text);
    }

    GeometryEntry* open_entry(void* writer)
    {
        auto* stream = writer ? lmv_state<GeometryStream>(writer) : nullptr;
        return stream && !stream->pack.empty() ? &stream->pack.back() : nullptr;
    }

    void write_node(const TreeNode& node, std::string& out)
    {
        out += "{\"name\":" + lmv_json_string(node.name) + ",\"dbId\":" + std::to_string(node.dbId);
        if (node.hasTransform)
            out += ",\"transform\":" + numbers(node.transform, 12);
        out += ",\"geometry\":[";
        for (size_t i = 0; i < node.geometry.size(); ++i)
            out += (i ? "," : "") + lmv_json_string(node.geometry[i]);
        out += "],\"children\":[";
        for (size_t i = 0; i < node.children.size(); ++i)
        {
            if (i)
                out += ",";
            write_node(*node.children[i], out);
        }
        out += "]}";
    }

    bool write_tree(PackageState* package)
    {
        std::string text = "{\"roots\":[";
        const auto& roots = package->streams->tree.roots;
        for (size_t i = 0; i < roots.size(); ++i)
        {
            if (i)
                text += ",";
            write_node(*roots[i], text);
        }
        return lmv_write_file(package->dir + "/instance_tree.json", text + "]}\n");
    }

    bool write_metadata(PackageState* package)
    {
        const MetadataState& meta = package->streams->metadata;
        std::string text = "{\"unit\":" + lmv_json_string(meta.unit);
        if (meta.hasRange)
            text += ",\"sceneBox\":{\"min\":" + numbers(meta.min, 3) + ",\"max\":" + numbers(meta.max, 3) + "}";
        return lmv_write_file(package->dir + "/metadata.json", text + "}\n");
    }

    std::string join_array(const std::vector<std::string>& items)
    {
        std::string text = "[";
        for (size_t i = 0; i < items.size(); ++i)
            text += (i ? ",\n" : "\n") + items[i];
        return text + "\n]\n";
    }
}

// --- package ---------------------------------------------------------------------------------

// Opens the package in the folder that path names, creating the folder; null when it cannot.
LMV_EXPORT void* OpenPackage(void* package, void* path, void* /*fileMap*/)
{
    if (!package || !path || !lmv_state<std::string>(path) || lmv_state<PackageState>(package))
        return nullptr;
    std::string dir = *lmv_state<std::string>(path);
    std::error_code error;
    std::filesystem::create_directories(dir, error);
    if (dir.empty() || !std::filesystem::is_directory(dir, error))
        return nullptr;
    auto* state = new PackageState();
    state->dir = dir;
    state->streams = new PackageStreams();
    state->streams->geometry.package = state;
    lmv_state<PackageState>(package) = state;
    return package;
}

// Writes what is left (the last pack, the tree, cameras, metadata, materials) and frees the state.
LMV_EXPORT void ClosePackage(void* package)
{
    PackageState* state = package_of(package);
    if (!state)
        return;
    write_pack(state->streams->geometry);
    write_tree(state);
    lmv_write_file(state->dir + "/cameras.json", join_array(state->streams->cameras));
    write_metadata(state);
    lmv_write_file(state->dir + "/materials.json", join_array(state->materials));
    delete state->streams;
    delete state;
    lmv_state<PackageState>(package) = nullptr;
}

// The package's own streams: each Open call returns the same one.
LMV_EXPORT void* OpenGeometryWriter(void* package)
{
    PackageState* state = package_of(package);
    return state ? &state->streams->geometryHandle : nullptr;
}

LMV_EXPORT void* OpenInstanceTreeWriter(void* package)
{
    PackageState* state = package_of(package);
    return state ? &state->streams->treeHandle : nullptr;
}

LMV_EXPORT void* OpenCameraWriter(void* package)
{
    PackageState* state = package_of(package);
    return state ? &state->streams->camerasHandle : nullptr;
}

LMV_EXPORT void* GetPackageMetadata(void* package)
{
    PackageState* state = package_of(package);
    return state ? &state->streams->metadataHandle : nullptr;
}

// --- geometry --------------------------------------------------------------------------------

// How many geometries one pack holds before the next starts; 0 for no limit.
LMV_EXPORT void SetGeometryCount(void* writer, uint64_t perPack)
{
    if (writer)
        lmv_state<GeometryStream>(writer)->perPack = perPack;
}

// Starts a geometry: a mesh (vertices, then normals and uvs when flagged, then triangles) or,
// with isLines, a polyline of vertexCount points. Names are unique in the package.
LMV_EXPORT bool WriteGeometryMesh(void* writer, const char* name, uint32_t material, uint32_t vertexCount,
                                  bool hasNormals, bool hasUvs, bool isLines)
{
    if (!writer || !name || !*name)
        return false;
    auto* stream = lmv_state<GeometryStream>(writer);
    if (!stream->names.insert(name).second)
        return false;
    if (stream->perPack && stream->pack.size() >= stream->perPack && !write_pack(*stream))
        return false;
    GeometryEntry entry;
    entry.name = name;
    entry.material = material;
    entry.vertexCount = vertexCount;
    entry.hasNormals = hasNormals && !isLines;
    entry.hasUvs = hasUvs && !isLines;
    entry.isLines = isLines;
    if (entry.hasUvs)
        entry.uvs.assign(size_t(vertexCount) * 2, 0.0f);
    stream->pack.push_back(std::move(entry));
    return true;
}

LMV_EXPORT bool WriteVertex(void* writer, float x, float y, float z)
{
    GeometryEntry* g = open_entry(writer);
    if (!g || g->vertices.size() >= size_t(g->vertexCount) * 3)
        return false;
    g->vertices.insert(g->vertices.end(), {x, y, z});
    return true;
}

LMV_EXPORT bool WriteNormal(void* writer, float x, float y, float z)
{
    GeometryEntry* g = open_entry(writer);
    if (!g || !g->hasNormals || g->normals.size() >= size_t(g->vertexCount) * 3)
        return false;
    g->normals.insert(g->normals.end(), {x, y, z});
    return true;
}

// The uv of the vertex at index.
LMV_EXPORT bool WriteIndexedVertex(void* writer, float u, float v, uint32_t index)
{
    GeometryEntry* g = open_entry(writer);
    if (!g || !g->hasUvs || index >= g->vertexCount)
        return false;
    g->uvs[size_t(index) * 2] = u;
    g->uvs[size_t(index) * 2 + 1] = v;
    return true;
}

LMV_EXPORT bool WriteTriangle(void* writer, uint32_t a, uint32_t b, uint32_t c)
{
    GeometryEntry* g = open_entry(writer);
    if (!g || g->isLines || a >= g->vertexCount || b >= g->vertexCount || c >= g->vertexCount)
        return false;
    g->triangles.insert(g->triangles.end(), {a, b, c});
    return true;
}

// Writes the pack being filled; the next geometry starts a new pack.
LMV_EXPORT bool FlushGeometry(void* writer)
{
    return writer && write_pack(*lmv_state<GeometryStream>(writer));
}

// --- instance tree ---------------------------------------------------------------------------

// Adds the node as a root of the tree stream; it is written, with what lies under it then, to
// instance_tree.json when the package closes. The stream owns the node's state.
LMV_EXPORT void WriteInstanceNode(void* writer, void* node)
{
    if (!writer || !node || lmv_state<TreeNode>(node))
        return;
    auto root = std::make_unique<TreeNode>();
    lmv_state<TreeNode>(node) = root.get();
    lmv_state<TreeStream>(writer)->roots.push_back(std::move(root));
}

// kind 0: child becomes a new node named name under parent (the parent owns its state).
// kind 1: name is a geometry of the package that parent draws; child is not used.
LMV_EXPORT bool AddNamedChild(void* parent, const char* name, uint32_t kind, void* child)
{
    TreeNode* node = parent ? lmv_state<TreeNode>(parent) : nullptr;
    if (!node || !name)
        return false;
    if (kind == 1)
    {
        node->geometry.push_back(name);
        return true;
    }
    if (kind != 0 || !child || lmv_state<TreeNode>(child))
        return false;
    auto added = std::make_unique<TreeNode>();
    added->name = name;
    lmv_state<TreeNode>(child) = added.get();
    node->children.push_back(std::move(added));
    return true;
}

LMV_EXPORT void SetNodeId(void* node, uint64_t id)
{
    if (node && lmv_state<TreeNode>(node))
        lmv_state<TreeNode>(node)->dbId = id;
}

// Copies the affine transform onto the node.
LMV_EXPORT void* SetNodeTransform(void* node, void* transform)
{
    if (node && lmv_state<TreeNode>(node) && transform && lmv_state<AffineState>(transform))
    {
        TreeNode* n = lmv_state<TreeNode>(node);
        std::copy(lmv_state<AffineState>(transform)->m, lmv_state<AffineState>(transform)->m + 12, n->transform);
        n->hasTransform = true;
    }
    return node;
}

// --- maths -----------------------------------------------------------------------------------

// The linear part from the basis vectors X, Y and Z (three floats each); no translation.
LMV_EXPORT void* CreateAffineTransform(void* transform, float xx, float xy, float xz, float yx, float yy, float yz,
                                       float zx, float zy, float zz)
{
    AffineState* t = state_or_create<AffineState>(transform);
    const float m[12] = {xx, xy, xz, yx, yy, yz, zx, zy, zz, 0, 0, 0};
    std::copy(m, m + 12, t->m);
    return transform;
}

LMV_EXPORT void* TranslateMatrix(void* transform, float x, float y, float z)
{
    AffineState* t = state_or_create<AffineState>(transform);
    t->m[9] = x;
    t->m[10] = y;
    t->m[11] = z;
    return transform;
}

LMV_EXPORT void ReleaseMatrix(void* transform)
{
    release<AffineState>(transform);
}

// A float point or direction.
LMV_EXPORT void* SetPointValues(void* vector, float x, float y, float z)
{
    return set_three<Float3State>(vector, x, y, z);
}

LMV_EXPORT void ReleasePoint(void* vector)
{
    release<Float3State>(vector);
}

// A box by its sizes along X, Y and Z.
LMV_EXPORT void* SetBoxExtents(void* box, float x, float y, float z)
{
    return set_three<Float3State>(box, x, y, z);
}

LMV_EXPORT void ReleaseBox(void* box)
{
    release<Float3State>(box);
}

// A double point.
LMV_EXPORT void* SetVectorValues(void* vector, double x, double y, double z)
{
    return set_three<Double3State>(vector, x, y, z);
}

LMV_EXPORT void ReleaseVector(void* vector)
{
    release<Double3State>(vector);
}

// --- cameras ---------------------------------------------------------------------------------

LMV_EXPORT void* SetCameraProjection(void* camera, int projection)
{
    state_or_create<CameraState>(camera)->projection = projection;
    return camera;
}

LMV_EXPORT void SetCameraPosition(void* camera, void* point)
{
    if (point && lmv_state<Float3State>(point))
        std::copy(lmv_state<Float3State>(point)->v, lmv_state<Float3State>(point)->v + 3, state_or_create<CameraState>(camera)->position);
}

LMV_EXPORT void SetCameraTarget(void* camera, void* point)
{
    if (point && lmv_state<Float3State>(point))
        std::copy(lmv_state<Float3State>(point)->v, lmv_state<Float3State>(point)->v + 3, state_or_create<CameraState>(camera)->target);
}

LMV_EXPORT void SetCameraFieldOfView(void* camera, float radians)
{
    state_or_create<CameraState>(camera)->fieldOfView = radians;
}

// The sizes of the viewed box: width, height and depth.
LMV_EXPORT void SetCameraBounds(void* camera, void* box)
{
    if (!box || !lmv_state<Float3State>(box))
        return;
    CameraState* c = state_or_create<CameraState>(camera);
    std::copy(lmv_state<Float3State>(box)->v, lmv_state<Float3State>(box)->v + 3, c->bounds);
    c->hasBounds = true;
}

LMV_EXPORT void ReleaseCamera(void* camera)
{
    release<CameraState>(camera);
}

// Adds the camera to cameras.json; index receives its position there.
LMV_EXPORT bool WriteCameraDefinition(void* writer, void* camera, uint32_t* index)
{
    if (!writer || !camera || !lmv_state<CameraState>(camera))
        return false;
    const CameraState& c = *lmv_state<CameraState>(camera);
    std::string text = std::string("{\"projection\":") + (c.projection == 0 ? "\"perspective\"" : "\"orthographic\"");
    text += ",\"position\":" + numbers(c.position, 3) + ",\"target\":" + numbers(c.target, 3);
    text += ",\"fieldOfView\":" + number(c.fieldOfView);
    if (c.hasBounds)
        text += ",\"bounds\":" + numbers(c.bounds, 3);
    auto& cameras = *lmv_state<std::vector<std::string>>(writer);
    cameras.push_back(text + "}");
    if (index)
        *index = uint32_t(cameras.size() - 1);
    return true;
}

// --- metadata --------------------------------------------------------------------------------

// The scene box, from its min and max corners.
LMV_EXPORT void SetMetadataRange(void* metadata, void* min, void* max)
{
    if (!metadata || !min || !max || !lmv_state<Double3State>(min) || !lmv_state<Double3State>(max))
        return;
    MetadataState* meta = lmv_state<MetadataState>(metadata);
    std::copy(lmv_state<Double3State>(min)->v, lmv_state<Double3State>(min)->v + 3, meta->min);
    std::copy(lmv_state<Double3State>(max)->v, lmv_state<Double3State>(max)->v + 3, meta->max);
    meta->hasRange = true;
}

LMV_EXPORT void SetMetadataUnit(void* metadata, void* unit)
{
    if (metadata && unit && lmv_state<std::string>(unit))
        lmv_state<MetadataState>(metadata)->unit = *lmv_state<std::string>(unit);
}
