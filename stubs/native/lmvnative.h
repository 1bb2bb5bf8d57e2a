// Stand-in for the native package writer and property database that the library calls through
// Module1's DllImports. Each managed pointer names a small block whose first word points at the
// native object's state; the stand-in writes plain JSON files.
#pragma once
#include <cstdint>
#include <string>
#include <vector>

#define LMV_EXPORT extern "C" __attribute__((visibility("default")))

// The state object stored in the first word of a block that managed code holds.
template <typename T> T*& lmv_state(void* block) { return *reinterpret_cast<T**>(block); }

// A JSON string literal, quotes included.
std::string lmv_json_string(const std::string& text);

// Writes text to a file, replacing it; false when the file cannot be written.
bool lmv_write_file(const std::string& path, const std::string& text);

// The geometry, instance tree, camera and metadata streams of a package (package.cpp).
struct PackageStreams;

// The package that OpenPackage opens in a folder.
struct PackageState
{
    std::string dir;                     // the package folder
    std::vector<std::string> materials;  // one JSON object a material, written to materials.json
    PackageStreams* streams = nullptr;   // created by OpenPackage, written and freed by ClosePackage
};
