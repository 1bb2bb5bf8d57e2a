// The native types that Module1's pointers name. Managed code only passes pointers to them; a
// native object keeps its state behind a pointer stored in this memory. Where the code states a
// size (PropertyTable 96, PropertyDatabase 8, std.ec 16) the struct has it.

namespace autodesk.cloudplatform.package
{
    public unsafe struct Package { void* state; public enum CompressionLevel { None, Fast, Best } }
    public unsafe struct InstanceTreeNode { void* state; public struct PathID { void* state; } }
    public unsafe struct MaterialWriterStream { void* state; }
    public unsafe struct SimpleMaterial
    {
        void* state;
        public enum ColorType { Diffuse, Ambient, Specular, Emissive }
        public enum ScalarType { Opacity, Shininess, Reflectivity }
        public struct Color { public float r, g, b, a; }
    }
    public unsafe struct GeometryWriterStream { void* state; }
    public unsafe struct InstanceTreeWriterStream { void* state; }
    public unsafe struct CameraDefinitionWriterStream { void* state; }
    public unsafe struct CameraDefinition { void* state; }
    public struct ICameraDefinition { public enum Projection { Perspective, Orthographic } }
    public unsafe struct Metadata { void* state; }
    public unsafe struct CustomNumberProperty { void* state; }
    public unsafe struct IReadFileMap { void* state; }
}

namespace autodesk.cloudplatform.core.@string
{
    public unsafe struct UTF8String { void* state; }
}

namespace autodesk.cloudplatform.core.math
{
    public unsafe struct IAffineTransform { void* state; }
    public unsafe struct Vector3 { void* state; }
    public unsafe struct bg { void* state; }
    public unsafe struct bh { void* state; }
    public unsafe struct bi { void* state; }
    public unsafe struct cb { void* state; }
    public unsafe struct cq { void* state; }
    public unsafe struct er { void* state; }
}

namespace autodesk.cloudplatform.designdescription
{
    public unsafe struct DesignObject { void* state; }
    public unsafe struct DesignDescription { void* state; }
    public unsafe struct DesignGraph { void* state; }
}

namespace autodesk.platform.core.@string
{
    public unsafe struct UTF8String { void* state; }
    public unsafe struct WideString { void* state; }
}

namespace autodesk.platform.assets
{
    public unsafe struct IAssetLibraryManager { void* state; }
    public unsafe struct IAssetLibrary { void* state; }
}

namespace autodesk.platform.assets.json
{
    public unsafe struct AssetEntry { void* state; }
}

namespace pdb
{
    public unsafe struct PropertyDatabase { void* state; }
    public unsafe struct PropertyTable { fixed byte state[96]; }
    public unsafe struct ExternalReferenceMap { void* state; }
}

namespace sdb
{
    public unsafe struct Value { void* state; }
    public unsafe struct AttributeDef { void* state; }
}

namespace e
{
    public unsafe struct cJSON { void* state; }
    public struct ToJSON { public unsafe struct FileReference { void* state; } }
    public struct IPropertyConstTable { public unsafe struct IProperty { void* state; } }
}

namespace std
{
    public unsafe struct NodeStackList { void* state; }
    public unsafe struct NodeStackHandle { void* state; }
    public unsafe struct ViewIdHandle { void* state; }
    public unsafe struct ec { fixed byte state[16]; }
    public unsafe struct aq { void* state; }
    public unsafe struct bl { void* state; }
    public unsafe struct bo { void* state; }
    public unsafe struct bs { void* state; }
    public unsafe struct bt { void* state; }
    public unsafe struct bw { void* state; }
    public unsafe struct bz { void* state; }
    public unsafe struct ca { void* state; }
    public unsafe struct cc { void* state; }
    public unsafe struct ce { void* state; }
    public unsafe struct cg { void* state; }
    public unsafe struct ci { void* state; }
    public unsafe struct cj { void* state; }
    public unsafe struct ck { void* state; }
    public unsafe struct cl { void* state; public unsafe struct _Bxty { void* state; } }
    public unsafe struct cm { void* state; }
    public unsafe struct cn { void* state; }
    public unsafe struct co { void* state; }
    public unsafe struct cp { void* state; }
    public unsafe struct cw { void* state; }
    public unsafe struct cy { void* state; }
    public unsafe struct da { void* state; }
    public unsafe struct dd { void* state; }
    public unsafe struct de { void* state; }
    public unsafe struct df { void* state; }
    public unsafe struct dg { void* state; }
    public unsafe struct dh { void* state; }
    public unsafe struct eb { void* state; }
    public unsafe struct ed { void* state; }
    public unsafe struct ee { void* state; }
    public unsafe struct ef { void* state; }
    public unsafe struct eh { void* state; }
    public unsafe struct ei { void* state; }
    public unsafe struct eq { void* state; }
    public unsafe struct es { void* state; }
    public unsafe struct eu { void* state; }
    public unsafe struct ew { void* state; }
    public unsafe struct ez { void* state; }
    public unsafe struct fg { void* state; }
    public unsafe struct fh { void* state; }
    public unsafe struct fi { void* state; }
    public unsafe struct fn { void* state; }
    public unsafe struct fq { void* state; }
    public unsafe struct fu { void* state; }
    public unsafe struct fv { void* state; }
    public unsafe struct fw { void* state; }
    public unsafe struct fx { void* state; }
    public unsafe struct fy { void* state; }
    public unsafe struct fz { void* state; }
    public unsafe struct gb { void* state; }
    public unsafe struct gd { void* state; }
    public unsafe struct ge { void* state; }
    public unsafe struct gf { void* state; }
    public unsafe struct gg { void* state; }
    public unsafe struct gm { void* state; }
    public unsafe struct go { void* state; }
    public unsafe struct gq { void* state; }
    public unsafe struct gr { void* state; }
    public unsafe struct gs { void* state; }
    public unsafe struct gt { void* state; }
}

public unsafe struct LanguageSupport { void* state; }
public unsafe struct hf { void* state; }
public unsafe struct _Container_proxy { void* state; }
public unsafe struct _s__ThrowInfo { void* state; }
public unsafe struct _EXCEPTION_POINTERS { void* state; }
public unsafe struct __std_exception_data { void* state; }
