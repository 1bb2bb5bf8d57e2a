// The native types that Module1's pointers name. Managed code only passes pointers to them; a
// native object keeps its state behind a pointer stored in this memory. Where the code states a
// size (PropertyTable 96, PropertyDatabase 8, std.AssetCache 16) the struct has it.

namespace autodesk.cloudplatform.package
{
    /// <summary>
    /// CompressionLevel offers three levels, None, Fast and Best; the package state itself stays
    /// behind the pointer.
    /// </summary>
    public unsafe struct Package { void* state; public enum CompressionLevel { None, Fast, Best } }
    /// <summary>
    /// Module1's node stack stores pointers to these nodes, and a pop frees each one as an 8-byte
    /// block.
    /// </summary>
    public unsafe struct InstanceTreeNode { void* state; public struct PathID { void* state; } }
    public unsafe struct MaterialWriterStream { void* state; }
    /// <summary>
    /// The nested Color holds four floats, r, g, b and a, inline, while the material's own state
    /// stays behind the pointer.
    /// </summary>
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
    /// <summary>
    /// Holds no state, only the Projection enum with its Perspective and Orthographic values.
    /// </summary>
    public struct ICameraDefinition { public enum Projection { Perspective, Orthographic } }
    public unsafe struct Metadata { void* state; }
    public unsafe struct CustomNumberProperty { void* state; }
    public unsafe struct IReadFileMap { void* state; }
}

namespace autodesk.cloudplatform.core.@string
{
    /// <summary>
    /// Module1.Runtime aliases UTF8String to this type. NewUtf8String allocates it as an 8-byte
    /// block, and FreeUtf8String releases its text before deleting those 8 bytes.
    /// </summary>
    public unsafe struct UTF8String { void* state; }
}

namespace autodesk.cloudplatform.core.math
{
    public unsafe struct IAffineTransform { void* state; }
    public unsafe struct Vector3 { void* state; }
    public unsafe struct Ray { void* state; }
    public unsafe struct Point3f { void* state; }
    public unsafe struct Point3d { void* state; }
    public unsafe struct AffineMatrix { void* state; }
    public unsafe struct Quaternion { void* state; }
    public unsafe struct Box3f { void* state; }
}

namespace autodesk.cloudplatform.designdescription
{
    public unsafe struct DesignObject { void* state; }
    public unsafe struct DesignDescription { void* state; }
    public unsafe struct DesignGraph { void* state; }
}

namespace autodesk.platform.core.@string
{
    /// <summary>
    /// A separate type from the one in autodesk.cloudplatform.core.string despite the same name;
    /// code using the alias in Module1 never reaches this one.
    /// </summary>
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
    /// <summary>
    /// One pointer wide, matching the 8-byte block the DbManager constructor allocates before
    /// calling CreatePropertyDatabase.
    /// </summary>
    public unsafe struct PropertyDatabase { void* state; }
    /// <summary>
    /// Unlike the other types, the table keeps 96 bytes inline, matching the AllocateBlock(96UL) in
    /// the DbManager constructor.
    /// </summary>
    public unsafe struct PropertyTable { fixed byte state[96]; }
    public unsafe struct ExternalReferenceMap { void* state; }
}

namespace sdb
{
    /// <summary>
    /// DbManager.NewValue allocates each value as an 8-byte block, and FreeValue releases it and
    /// deletes those 8 bytes.
    /// </summary>
    public unsafe struct Value { void* state; }
    public unsafe struct AttributeDef { void* state; }
}

namespace e
{
    /// <summary>
    /// Module1.print takes a pointer to this type together with a depth and a format flag.
    /// </summary>
    public unsafe struct cJSON { void* state; }
    public struct ToJSON { public unsafe struct FileReference { void* state; } }
    public struct IPropertyConstTable { public unsafe struct IProperty { void* state; } }
}

namespace std
{
    public unsafe struct NodeStackList { void* state; }
    /// <summary>
    /// The first word holds the address of the top 16-byte cell, or zero when the stack is empty;
    /// Module1.PushNodeStack and PopNodeStack rewrite it.
    /// </summary>
    public unsafe struct NodeStackHandle { void* state; }
    /// <summary>
    /// DbManager.AddViewableToElement reads the first word as a pointer to the view id text and
    /// skips the entry when it is null.
    /// </summary>
    public unsafe struct ViewIdHandle { void* state; }
    /// <summary>
    /// Sixteen inline bytes rather than a single pointer, unlike most of the std types.
    /// </summary>
    public unsafe struct AssetCache { fixed byte state[16]; }
    public unsafe struct DefaultAllocator { void* state; }
    public unsafe struct StringBuffer { void* state; }
    public unsafe struct MapNodeIterator { void* state; }
    public unsafe struct VectorHeader { void* state; }
    public unsafe struct DequeHeader { void* state; }
    public unsafe struct MapHeader { void* state; }
    public unsafe struct ListNodeAllocator { void* state; }
    public unsafe struct ListNode { void* state; }
    public unsafe struct VectorNode { void* state; }
    public unsafe struct DequeValue { void* state; }
    public unsafe struct SetNode { void* state; }
    public unsafe struct MapNode { void* state; }
    public unsafe struct MapNodeList { void* state; }
    public unsafe struct Iterator { void* state; }
    public unsafe struct StringStorage { void* state; public unsafe struct _Bxty { void* state; } }
    public unsafe struct VectorNodeAllocator { void* state; }
    public unsafe struct DequeValueAllocator { void* state; }
    public unsafe struct SetNodeAllocator { void* state; }
    public unsafe struct MapNodeAllocator { void* state; }
    /// <summary>
    /// This and the other storage-block types are freed by Module1 reading their first 8 bytes as a
    /// block address, deleting any non-null block and writing zero back.
    /// </summary>
    public unsafe struct NodeStorageBlock { void* state; }
    public unsafe struct ValueStorageBlock { void* state; }
    public unsafe struct SetStorageBlock { void* state; }
    public unsafe struct MapStorageBlock { void* state; }
    public unsafe struct NodeStorage { void* state; }
    public unsafe struct ValueStorage { void* state; }
    public unsafe struct SetStorage { void* state; }
    public unsafe struct MapStorage { void* state; }
    public unsafe struct Container { void* state; }
    public unsafe struct BufferSlot { void* state; }
    /// <summary>
    /// Module1.ClearBufferBlock takes this allocator but never reads it; it zeroes only the 24-byte
    /// block it is given.
    /// </summary>
    public unsafe struct BufferSlotAllocator { void* state; }
    public unsafe struct FileReferenceAllocator { void* state; }
    public unsafe struct IteratorBase { void* state; }
    public unsafe struct IteratorBaseBlock { void* state; }
    /// <summary>
    /// Module1.OrphanIterators accepts a pointer to this type and leaves it untouched.
    /// </summary>
    public unsafe struct ProxyContainer { void* state; }
    public unsafe struct InstanceNodePointerAllocator { void* state; }
    public unsafe struct InstanceNodeMatrixAllocator { void* state; }
    public unsafe struct ProxyAllocator { void* state; }
    public unsafe struct GeometryEntry { void* state; }
    public unsafe struct AbstractStorage { void* state; }
    public unsafe struct OffsetStorage { void* state; }
    public unsafe struct CountedStorage { void* state; }
    /// <summary>
    /// Module1.ResetPropertyRange writes zero into the first 8 bytes, dropping the pointer without
    /// freeing anything behind it; ResetPropertyTable does the same for PropertyTableData.
    /// </summary>
    public unsafe struct PropertyRange { void* state; }
    public unsafe struct PropertyTableData { void* state; }
    public unsafe struct AbstractNode { void* state; }
    public unsafe struct CountedStorageBlock { void* state; }
    public unsafe struct OffsetNode { void* state; }
    public unsafe struct OffsetStorageBlock { void* state; }
    public unsafe struct CountedNode { void* state; }
    public unsafe struct AbstractStorageBlock { void* state; }
    public unsafe struct PropertyPointerAllocator { void* state; }
    public unsafe struct Utf8StringAllocator { void* state; }
    public unsafe struct AbstractNodeAllocator { void* state; }
    public unsafe struct OffsetNodeAllocator { void* state; }
    public unsafe struct CountedNodeAllocator { void* state; }
    public unsafe struct VectorStorageBlock { void* state; }
    public unsafe struct ListStorageBlock { void* state; }
    public unsafe struct QueueStorageBlock { void* state; }
    public unsafe struct VectorStorage { void* state; }
    public unsafe struct ListStorage { void* state; }
    public unsafe struct QueueStorage { void* state; }
}

/// <summary>
/// Module1.SetUpLanguageSupport initializes this state and then registers the unload events with
/// it, in that order.
/// </summary>
public unsafe struct LanguageSupport { void* state; }
public unsafe struct ErrorMessageHandle { void* state; }
public unsafe struct _Container_proxy { void* state; }
public unsafe struct _s__ThrowInfo { void* state; }
public unsafe struct _EXCEPTION_POINTERS { void* state; }
public unsafe struct __std_exception_data { void* state; }
