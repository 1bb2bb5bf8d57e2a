// Stand-in for the native allocator and the helpers every native part shares.
#include "lmvnative.h"
#include <cstdio>
#include <cstdlib>
#include <cstring>
#include <fstream>

LMV_EXPORT void* AllocateBlock(uint64_t size)
{
    return std::calloc(1, size ? size : 1);
}

// Module1 declares both the sized and the plain delete under one name.
extern "C" void lmv_delete(void* block, ...) __asm__("delete");
LMV_EXPORT void lmv_delete(void* block, ...)
{
    std::free(block);
}

LMV_EXPORT void ZeroMemory(void* block, uint64_t size)
{
    std::memset(block, 0, size);
}

std::string lmv_json_string(const std::string& text)
{
    std::string out = "\"";
    for (unsigned char c : text)
    {
        switch (c)
        {
        case '"': out += "\\\""; break;
        case '\\': out += "\\\\"; break;
        case '\n': out += "\\n"; break;
        case '\r': out += "\\r"; break;
        case '\t': out += "\\t"; break;
        default:
            if (c < 0x20)
            {
                char buf[8];
                std::snprintf(buf, sizeof buf, "\\u%04x", c);
                out += buf;
            }
            else
                out += static_cast<char>(c);
        }
    }
    return out + "\"";
}

bool lmv_write_file(const std::string& path, const std::string& text)
{
    std::ofstream file(path, std::ios::binary | std::ios::trunc);
    file << text;
    return static_cast<bool>(file);
}
