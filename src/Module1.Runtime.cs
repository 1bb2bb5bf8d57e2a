using System;
using System.Runtime.InteropServices;
using System.Text;
using autodesk.cloudplatform.package;
using e;
using std;
using UTF8String = autodesk.cloudplatform.core.@string.UTF8String;

// Module1's runtime helpers that the rest of Module1 calls, in their plainest working form. None
// of them is on a job's path except the node stack, ClearBufferBlock (through ReleaseBuffer) and
// the text helpers at the end, which the exporter, the materials and the database share.
internal partial class Module1
{
	internal static bool ra;
	internal static int DomainCount;
	internal static bool NativeInitialized;
	internal static bool rg;
	internal static bool ExitPending;
	internal unsafe static delegate*<void>* __onexitbegin_m;
	internal unsafe static delegate*<void>* __onexitend_m;
	internal static ulong __exit_list_size_m;
	internal static __scrt_native_startup_state __scrt_current_native_startup_state;
	internal static uint __scrt_native_dllmain_reason;

	internal enum Progress { Default, Started, Finished }

	internal enum __scrt_native_startup_state { __scrt_native_startup_not_initialized, __scrt_native_startup_initializing, __scrt_native_startup_initialized }

	internal class ThisModule { }

	internal class ModuleUninitializer
	{
		internal static readonly ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

		internal void AddHandler(EventHandler handler)
		{
			AppDomain.CurrentDomain.DomainUnload += handler;
		}
	}

	internal class ModuleLoadException : Exception
	{
		internal ModuleLoadException(string message) : base(message) { }
		internal ModuleLoadException(string message, Exception innerException) : base(message, innerException) { }
	}

	internal class ModuleLoadExceptionHandlerException : ModuleLoadException
	{
		internal Exception NestedException { get; }

		internal ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) : base(message, innerException)
		{
			NestedException = nestedException;
		}
	}

	// An allocation whose byte size would overflow.
	internal static void ThrowArrayTooLarge()
	{
		throw new OverflowException("The requested array is too large.");
	}

	internal unsafe static void* AllocateLargeBlock(ulong size)
	{
		return AllocateBlock(size);
	}

	internal unsafe static VectorNode* AllocateVectorNode(VectorNodeAllocator* a) => AllocateNodeArray(a, 1);

	internal unsafe static DequeValue* AllocateDequeValue(DequeValueAllocator* a) => AllocateValueArray(a, 1);

	internal unsafe static MapNode* AllocateMapNode(MapNodeAllocator* a) => AllocateMapNodes(a, 1);

	// Each storage holds its block in the first field: it is freed and the field cleared.
	internal unsafe static void FreeNodeBlock(NodeStorageBlock* a) => FreeFirstField(a);

	internal unsafe static void FreeValueBlock(ValueStorageBlock* a) => FreeFirstField(a);

	internal unsafe static void FreeSetBlock(SetStorageBlock* a) => FreeFirstField(a);

	internal unsafe static void FreeMapBlock(MapStorageBlock* a) => FreeFirstField(a);

	internal unsafe static void FreeContainerBlock(Container* a) => FreeFirstField(a);

	internal unsafe static void FreeIteratorBlock(IteratorBaseBlock* a) => FreeFirstField(a);

	internal unsafe static void FreeVectorBlock(VectorStorageBlock* a) => FreeFirstField(a);

	internal unsafe static void FreeListBlock(ListStorageBlock* a) => FreeFirstField(a);

	internal unsafe static void FreeQueueBlock(QueueStorageBlock* a) => FreeFirstField(a);

	internal unsafe static void FreeCountedBlock(CountedStorageBlock* a, AbstractNodeAllocator* allocator) => FreeFirstField(a);

	internal unsafe static void FreeOffsetBlock(OffsetStorageBlock* a, OffsetNodeAllocator* allocator) => FreeFirstField(a);

	internal unsafe static void FreeAbstractBlock(AbstractStorageBlock* a, CountedNodeAllocator* allocator) => FreeFirstField(a);

	internal unsafe static void ResetPropertyRange(PropertyRange* a) => *(long*)a = 0L;

	internal unsafe static void ResetPropertyTable(PropertyTableData* a) => *(long*)a = 0L;

	// No iterator is ever registered with a proxy, so none has to be orphaned.
	internal unsafe static void OrphanIterators(ProxyContainer* a)
	{
	}

	// The 24-byte block of a buffer holds no owned nodes of its own; it is cleared before the
	// caller frees it.
	internal unsafe static void ClearBufferBlock(BufferSlotAllocator* a, nint block)
	{
		if (block != 0)
			ZeroMemory((void*)block, 24);
	}

	private unsafe static void FreeFirstField(void* a)
	{
		var block = (void*)(nint)(*(long*)a);
		if (block != null)
			delete(block);
		*(long*)a = 0L;
	}

	[DllImport("lmvnative", CallingConvention = CallingConvention.Cdecl)]
	internal unsafe static extern sbyte* print(cJSON* item, int depth, int format);

	internal static void MarkNativeStartupInitialized()
	{
		__scrt_current_native_startup_state = __scrt_native_startup_state.__scrt_native_startup_initialized;
	}

	internal unsafe static void SetUpLanguageSupport(LanguageSupport* a)
	{
		InitLanguageSupport(a);
		RegisterUnloadEvents(a);
	}

	internal static void RunModuleExitCallback()
	{
		_exit_callback();
	}

	internal unsafe static void AllocateManagedHandle(object value)
	{
		ManagedHandle = (void*)GCHandle.ToIntPtr(GCHandle.Alloc(value));
	}

	internal unsafe static object GetManagedHandleTarget()
	{
		return ManagedHandle == null ? null : GCHandle.FromIntPtr(new IntPtr(ManagedHandle)).Target;
	}

	internal unsafe static void FreeManagedHandle()
	{
		if (ManagedHandle != null)
			GCHandle.FromIntPtr(new IntPtr(ManagedHandle)).Free();
		ManagedHandle = null;
	}

	internal static bool IsStartupComplete() => StartupComplete;

	internal static bool HasExitHandlers() => ExitHandlerCount != 0;

	internal unsafe static void _app_exit_callback()
	{
		RunExitList(ref __onexitbegin_app_domain, ref __onexitend_app_domain);
	}

	internal unsafe static void _exit_callback()
	{
		RunExitList(ref __onexitbegin_m, ref __onexitend_m);
	}

	// Runs the registered functions last first, then frees the encoded list.
	private unsafe static void RunExitList(ref delegate*<void>* begin, ref delegate*<void>* end)
	{
		if (begin == null)
			return;
		var first = (delegate*<void>*)DecodePointer(begin);
		for (var p = end; p > begin; )
		{
			--p;
			(*(first + (p - begin)))();
		}
		Marshal.FreeHGlobal((IntPtr)first);
		begin = end = null;
	}

	// The node stack of the instance tree that the exporter fills: the stack's block holds the top
	// cell, each cell (16 bytes) the pushed node and the cell below. The stack owns the nodes pushed
	// on it: a pop frees the top cell and its node's 8-byte block.
	internal unsafe static void PushNodeStack(NodeStackHandle* stack, InstanceTreeNode* node)
	{
		var cell = (long*)AllocateBlock(16);
		cell[0] = (long)node;
		cell[1] = *(long*)stack;
		*(long*)stack = (long)cell;
	}

	// The slot of the top node; null when the stack is empty.
	internal unsafe static InstanceTreeNode** PeekNodeStack(NodeStackHandle* stack)
	{
		return (InstanceTreeNode**)(nint)(*(long*)stack);
	}

	internal unsafe static void PopNodeStack(NodeStackHandle* stack)
	{
		var cell = (long*)(nint)(*(long*)stack);
		if (cell == null)
			throw new InvalidOperationException("The node stack is empty.");
		*(long*)stack = cell[1];
		if (cell[0] != 0)
			delete((void*)(nint)cell[0], 8);
		delete(cell, 16);
	}

	// Pops what is left, so that only the stack's own block remains to be freed.
	internal unsafe static void ClearNodeStack(NodeStackHandle* stack)
	{
		while (*(long*)stack != 0)
			PopNodeStack(stack);
	}

	// Text for the natives: NUL-terminated UTF-8, and a string handle (an 8-byte block) holding it.
	internal static byte[] Utf8(string text)
	{
		return Encoding.UTF8.GetBytes((text ?? string.Empty) + "\0");
	}

	internal unsafe static UTF8String* NewUtf8String(string text)
	{
		var str = (UTF8String*)AllocateBlock(8);
		fixed (byte* chars = Utf8(text))
		{
			AssignUtf8FromChars(str, (sbyte*)chars);
		}
		return str;
	}

	internal unsafe static void FreeUtf8String(UTF8String* str)
	{
		ReleaseUtf8String(str);
		delete(str, 8);
	}
}
