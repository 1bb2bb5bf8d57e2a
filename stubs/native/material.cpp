// Stand-in for the native material writer: UTF-8 string handles, the package's material list and
// the assets (textures) that materials bring into the package.
#include "lmvnative.h"
#include <filesystem>
#include <system_error>

namespace fs = std::filesystem;

// A UTF8String block holds a std::string; a null handle or state reads as the empty string.
static std::string utf8_text(void* block)
{
    return block && lmv_state<std::string>(block) ? *lmv_state<std::string>(block) : std::string();
}

LMV_EXPORT void* AssignUtf8FromChars(void* block, const char* chars)
{
    auto& text = lmv_state<std::string>(block);
    if (!text)
        text = new std::string();
    text->assign(chars ? chars : "");
    return block;
}

LMV_EXPORT void ReleaseUtf8String(void* block)
{
    delete lmv_state<std::string>(block);
    lmv_state<std::string>(block) = nullptr;
}

// The material writer of a package is the package itself: its materials are PackageState::materials.
LMV_EXPORT void* OpenMaterialWriter(void* package)
{
    return package && lmv_state<PackageState>(package) ? package : nullptr;
}

// Starts the next material (index materials.size()) with its name and definition.
LMV_EXPORT bool WriteMaterialEntry(void* stream, void* name, void* definition)
{
    if (!stream)
        return false;
    lmv_state<PackageState>(stream)->materials.push_back(
        "{\"name\":" + lmv_json_string(utf8_text(name)) +
        ",\"definition\":" + lmv_json_string(utf8_text(definition)) + "}");
    return true;
}

// Adds "key": value to the last material; value is JSON text (a number, an array, a string).
LMV_EXPORT bool WriteMaterialPair(void* stream, void* key, void* value)
{
    if (!stream || lmv_state<PackageState>(stream)->materials.empty())
        return false;
    std::string json = utf8_text(value);
    if (json.empty())
        return false;
    std::string& material = lmv_state<PackageState>(stream)->materials.back();
    material.pop_back();
    material += "," + lmv_json_string(utf8_text(key)) + ":" + json + "}";
    return true;
}

// A file that a material refers to: its name in the package (the URI, else the id) and the file
// it is copied from. The stand-in keeps no asset manifest, so type, sizes and typeset are unused.
struct AssetEntryState
{
    std::string uri, source;
};

LMV_EXPORT void* InitAssetEntry(void* entry, void* id, void* type, void* uri, void* source,
                                uint64_t size, uint64_t usize, void* typeset)
{
    auto& state = lmv_state<AssetEntryState>(entry);
    delete state;
    state = new AssetEntryState{utf8_text(uri), utf8_text(source)};
    if (state->uri.empty())
        state->uri = utf8_text(id);
    return entry;
}

LMV_EXPORT void ReleaseAssetEntry(void* entry)
{
    delete lmv_state<AssetEntryState>(entry);
    lmv_state<AssetEntryState>(entry) = nullptr;
}

// Copies the entry's source to its URI under the package folder. A file already there is kept
// unless replace is set. True when the package holds the asset afterwards.
LMV_EXPORT bool TryAddAsset(void* package, void* entry, bool replace)
{
    AssetEntryState* asset = entry ? lmv_state<AssetEntryState>(entry) : nullptr;
    if (!package || !lmv_state<PackageState>(package) || !asset || asset->uri.empty())
        return false;
    fs::path target = fs::path(lmv_state<PackageState>(package)->dir) / asset->uri;
    std::error_code error;
    if (!replace && fs::exists(target, error))
        return true;
    fs::create_directories(target.parent_path(), error);
    return fs::copy_file(asset->source, target, fs::copy_options::overwrite_existing, error);
}
